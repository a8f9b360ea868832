/*
 * Plain settings holder whose iOS review option defaults to off.
 */
namespace ZendaTra
{
	public class RateBoxSettings
	{
		public RateBoxSettings()
		{
			this.UseIOSReview = false;
		}

		public bool UseIOSReview { get; set; }
	}
}
