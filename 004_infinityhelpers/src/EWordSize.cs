namespace infinity.helpers
{
	/// <summary>
	/// Values equal the size in bytes; Zero is declared last but is still the default value.
	/// </summary>
	public enum EWordSize: byte
	{
		[Singular("byte"), Plural("bytes")] Byte = 1,
		[Singular("word"), Plural("words")] Word2 = 2, // this keeps EWordSize cast compatible with sizeof
		Three = 3,
		Zero = 0,
	}
}
