/*
 * Eight language codes as an enum, valued 0 to 7 in order.
 */
namespace Framework.Localization
{
	public enum Language
	{
		EN,
		ES,
		RU,
		UA,
		FR,
		DE,
		CH,
		KR
	}
}
