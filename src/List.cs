/*
 * Looks up a value in one array and uses the same position in a second array, either to return an
 * entry (Swap) or to invoke a delegate (the Call overloads). All four methods share the same scan.
 * The last slot of sourceList is never compared and serves as the fallback, so destinationList
 * must be at least as long as sourceList. The returned bool is true only for a match before that
 * last slot.
 */
using System;
using System.Collections.Generic;

namespace MidaVia
{
    public static class List
    {
        /// <summary>
        /// These are the delegate shapes the Call overloads invoke; the bool a Subfunction returns
        /// is discarded.
        /// </summary>
        public delegate bool Subfunction( object args );
        public delegate void Subroutine();

        #region Properties

        public static string ClassName
        {
            get
            {
                return "List";
            }
        }

        public static string FullClassName
        {
            get
            {
                return "MidaVia.List";
            }
        }

        #endregion

        #region Methods

        public static bool Swap<TSrc, TDst>( TSrc source, TSrc[] sourceList, TDst[] destinationList, out TDst destination ) where TSrc : IEquatable<TSrc>
        {
            bool valueFound = false;

            int swapCount = sourceList.GetLength(0);

            int index;
            int lastAllowedIndex = swapCount - 1;

            // The scan stops one short of the end, so index ends at the match or at the last slot.
            // For sourceList {A, B, C} and destinationList {1, 2, 3}, B gives 2 and true, while C
            // or an unknown X both give 3 and false. With an empty sourceList the loop does not
            // run and index stays 0.
            for ( index = 0; index < lastAllowedIndex; index++ )
            {
                if ( sourceList[index].Equals( source ) )
                {
                    break;
                }
            }

            destination = destinationList[index];

            if ( index < lastAllowedIndex )
            {
                valueFound = true;
            }

            return valueFound;
        }

        public static bool Call<TSrc>( TSrc source, TSrc[] sourceList, Subroutine[] destinationList ) where TSrc : IEquatable<TSrc>
        {
            bool valueFound = false;

            int swapCount = sourceList.GetLength(0);

            int index;
            int lastAllowedIndex = swapCount - 1;

            for ( index = 0; index < lastAllowedIndex; index++ )
            {
                if ( sourceList[index].Equals( source ) )
                {
                    break;
                }
            }

            Subroutine operation = destinationList[index];

            // After the scan this test is false only for an empty sourceList. Otherwise the
            // delegate runs for a match and for the fallback slot alike.
            if ( index <= lastAllowedIndex )
            {
                operation();
            }

            if ( index < lastAllowedIndex )
            {
                valueFound = true;
            }

            return valueFound;
        }

        public static bool Call<TSrc>( TSrc source, TSrc[] sourceList, Subfunction[] destinationList, object args ) where TSrc : IEquatable<TSrc>
        {
            bool valueFound = false;

            int swapCount = sourceList.GetLength(0);

            int index;
            int lastAllowedIndex = swapCount - 1;

            for ( index = 0; index < lastAllowedIndex; index++ )
            {
                if ( sourceList[index].Equals( source ) )
                {
                    break;
                }
            }

            Subfunction operation = destinationList[index];

            if ( index <= lastAllowedIndex )
            {
                operation( args );
            }

            if ( index < lastAllowedIndex )
            {
                valueFound = true;
            }

            return valueFound;
        }

        public static bool Call<TSrc>( TSrc source, TSrc[] sourceList, EventHandler[] destinationList, object sender, EventArgs e ) where TSrc : IEquatable<TSrc>
        {
            bool valueFound = false;

            int swapCount = sourceList.GetLength(0);

            int index;
            int lastAllowedIndex = swapCount - 1;

            for ( index = 0; index < lastAllowedIndex; index++ )
            {
                if ( sourceList[index].Equals( source ) )
                {
                    break;
                }
            }

            // The handler at the chosen slot receives sender and e unchanged, including when it is
            // the fallback.
            EventHandler operation = destinationList[index];

            if ( index <= lastAllowedIndex )
            {
                operation( sender, e );
            }

            if ( index < lastAllowedIndex )
            {
                valueFound = true;
            }

            return valueFound;
        }

        #endregion
    }
}
