/*
 * Wraps a collection in a CollectionViewSource and exposes its view with the given sort order and
 * filter already applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.Model;

public class CollectionViewSourceModel : ObservableRecipient
{
    private readonly CollectionViewSource _viewSource;

    public CollectionViewSourceModel(object collection, List<SortDescription>? sortDescriptions = null, Predicate<object>? filter = null)
    {
        _viewSource = new CollectionViewSource
        {
            Source = collection
        };
        // DeferRefresh holds back refreshing until the block is disposed, so adding several sort
        // descriptions and a filter causes one refresh instead of one per change.
        using (_viewSource.View.DeferRefresh())
        {
            if (sortDescriptions != null)
            {
                // Sort descriptions are added in list order, so the first one is the primary sort
                // key.
                foreach (var sortDescription in sortDescriptions)
                {
                    _viewSource.View.SortDescriptions.Add(sortDescription);
                }
            }

            if (filter != null)
            {
                _viewSource.View.Filter = filter;
            }
        }
    }

    public ICollectionView View => _viewSource.View;
}
