/*
 * Pairs a mail address with its display name.
 */
namespace HeartyMail
{
	public class CAddress
	{
		public string Address;
		public string Name;
	}
}
