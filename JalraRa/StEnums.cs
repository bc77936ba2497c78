namespace JalraRa
{
	public enum StConditionType
	{
		/// <summary>
		/// Starts at 1 so that 0 parses but fails the IsDefined check.
		/// </summary>
		equal = 1,
		equalOneOf,
		notEqual,
		less,
		lessOrEqual,
		greater,
		greaterOrEqual,
		/// <summary>
		/// Types from here on test bits and need the influencing var to define combi.
		/// </summary>
		hasOneOfBit,
		hasNotBits,
	}
	/// <summary>format style for scientific numbers</summary>
	public enum StSciStyle
	{
		/// <summary>Engineering</summary>
		Engineering,
		/// <summary>Exponent</summary>
		Exponent,
		/// <summary>Power10</summary>
		Power10,
	}
}
