namespace MiniBridge.AndroidApp
{
	/// <summary>
	/// Default comes first, so it is the zero value of an unset field.
	/// </summary>
	public enum LanguageEnum
	{
		Default,
		English,
		Hebrew,
	}
}
