/*
 * What a Facebook app request carries: a friend asking for a life, or a life sent. Sent as its
 * byte value in the request's data, so the numbers must stay as they are.
 */
namespace Titan.Managers
{
	public enum FacebookRequestType : byte
	{
		requestLife = 0,
		sendLife = 1
	}
}
