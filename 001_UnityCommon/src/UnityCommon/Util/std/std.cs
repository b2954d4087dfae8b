/*
 * Provides a small generic pair holder and a subclass whose second value can be compared.
 * StaticUpdater keeps each name and its update delegate in a pair. The nested comparer orders
 * pair_comparable items only by their second value, so it can be handed to List.Sort.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace UnityCommon.Util.std
{
    public class pair<T, U>
    {
        #region Members and Properties
        private T _first;
        private U _second;
        #endregion

        #region Constructors
        public pair()
        {
            // Fills both members with their type defaults, which are null for reference types and
            // zero for numbers.
            first = default(T);
            second = default(U);
        }

        public pair(T first, U second)
        {
            _first = first;
            _second = second;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gives the first type without needing an instance, for example pair&lt;string,
        /// int&gt;.first_type is typeof(string).
        /// </summary>
        public static System.Type first_type
        {
            get
            {
                return typeof(T);
            }
        }

        public static System.Type second_type
        {
            get
            {
                return typeof(U);
            }
        }

        public T first
        {
            get
            {
                return _first;
            }
            set
            {
                _first = value;
            }
        }

        public U second
        {
            get
            {
                return _second;
            }
            set
            {
                _second = value;
            }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Joins both values with a comma and a space, for example ("a", 3) gives "a, 3".
            return (first.ToString() + ", " + second.ToString());
        }
        #endregion

    }


    public class pair_comparable<T, U> : pair<T, U> where U : IComparable
    {
        #region Constructors
        public pair_comparable()
            : base()
        {

        }

        public pair_comparable(T first, U second)
            : base(first, second)
        {
        }
        #endregion

        #region  Sorter
        public class Sort_pair_comparable: System.Collections.Generic.Comparer<pair_comparable<T, U>>      
        {
            public Sort_pair_comparable()
            {

            }

            public override int Compare(pair_comparable<T, U> a, pair_comparable<T, U> b)
            {    
                // Only second is compared and first is ignored, so ("x", 3) against ("y", 5) gives
                // a negative result and two items with equal seconds count as equal.
                return a.second.CompareTo(b.second);
            }    
        } 
        #endregion

    }
}
