using System;

namespace OdinExtensions
{
	/// <summary>
	/// Property attribute used to define a enum collection for use with the GenericCollectionDrawer
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EnumCollectionAttribute : Attribute
	{
		/// <summary>
		/// The type of the enum.
		/// </summary>
		public readonly Type EnumType;

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumCollectionAttribute"/> class.
		/// </summary>
		/// <param name="enumType">Enum type.</param>
		public EnumCollectionAttribute(Type enumType)
		{
			// This is not checked to be an enum type; the drawer that reads it has to handle that.
			EnumType = enumType;
		}
	}
}
