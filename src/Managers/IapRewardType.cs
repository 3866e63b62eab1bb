/*
 * What an in-app purchase gives: coins, gems, unlimited lives for some minutes, one of each
 * booster, or the magnetic paddle.
 */
namespace Titan.Managers
{
	public enum IapRewardType
	{
		CurrencyPrimary,
		CurrencySecondary,
		UnlimitedLivesForXminutes,
		EachBooster1x,
		PaddleMagnetic
	}
}
