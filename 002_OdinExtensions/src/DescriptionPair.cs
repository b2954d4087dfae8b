using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OdinExtensions
{

	/// <summary>
	/// Pairs a value with its Description. Equality looks only at Value, so two pairs with the same
	/// value but different names are equal.
	/// </summary>
	public class DescriptionPair<T>
	{

		#region Fields

		private T value;

		private Description description;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public T Value { get { return value; } }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public Description Description { get { return description; } }

		#endregion

		#region Constructors

		public DescriptionPair(T value, Description descriptor)
		{

			this.value = value;
			this.description = descriptor;

		}

		/// <summary>
		/// The comment defaults to "", which matches what the Description(string) overload would
		/// give.
		/// </summary>
		public DescriptionPair(T value, string name) : this(value, new Description(name, "")) { }

		public DescriptionPair(T value, string name, string description) : this(value, new Description(name, description)) { }

		#endregion

		public static bool operator ==(DescriptionPair<T> a, DescriptionPair<T> b)
		{

			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				// This covers both arguments being null as well as the same instance.
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Return true if the fields match:
			return (a.Equals(b));
		}

		public static bool operator !=(DescriptionPair<T> a, DescriptionPair<T> b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{

			DescriptionPair<T> p = obj as DescriptionPair<T>;
			if ((DescriptionPair<T>)p == null)
			{
				return false;
			}
			// Only the values are compared; the descriptions are ignored. Object.Equals treats two
			// null values as equal.
			return System.Object.Equals(this.Value, p.Value);

		}

		public override int GetHashCode()
		{
			// Hashes only Value, matching Equals; a null value hashes to 0.
			return value == null ? 0 : value.GetHashCode ();
		}

		/// <summary>
		/// Gets the description from an object and returns it as a DescriptionPair.
		/// Useful where untyped lists of DescriptionPairs are used, such as in drawers.
		/// </summary>
		/// <returns>The description.</returns>
		/// <param name="item">Item.</param>
		public static DescriptionPair<T> GetDescription(object item)
		{
			if (item is DescriptionPair<T>)
			{
				return item as DescriptionPair<T>;
			}

			if (item != null)
			{
				// Throws InvalidCastException when item is neither a T nor a pair of T.
				return new DescriptionPair<T>((T)item, new Description(item.ToString(), ""));
			}
			else
			{
				// Null items become a "None" entry with default(T), so the output list always has
				// the same count as the input.
				return new DescriptionPair<T>(default(T), new Description("None", ""));
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>The description.</returns>
		/// <param name="item">Item.</param>
		public static IList<DescriptionPair<T>> GetDescriptions(IList items)
		{
			List<DescriptionPair<T>> descriptionPairs = new List<DescriptionPair<T>>();

			// Throws NullReferenceException if items is null.
			foreach (var item in items)
			{
				descriptionPairs.Add(GetDescription(item));
			}

			return descriptionPairs;

		}
	}

}
