namespace java.io
{
	/// <summary>
	/// Marker for classes whose instances may be stored and read back; it declares no members, the
	/// implementing classes keep their own serialVersionUID.
	/// </summary>
	public interface Serializable
	{
	}
}
