/*
 * Reason code with a title, a status and an integer code.
 */
using System;
using Solsaren.Jalvatra.Client.Generic;

namespace Solsaren.Jalvatra.Snapper.Model
{
    public class ReasonCode
    {
        public ReasonCode(string title, Status status, int code)
        {
            Title = title;
            Status = status;
            Code = code;
        }

        #region Properties

        public string Title { get; }

        public Status Status { get; }

        public int Code { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Two reason codes are equal when their Status is equal and their titles match ignoring
        /// case. Code is not compared, so entries differing only in code count as equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not ReasonCode rs)
            {
                return false;
            }

            return rs.Status.Equals(Status) && rs.Title.Equals(Title, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // The hash is taken from Title alone.
            return Title.GetHashCode();
        }

        #endregion
    }
}
