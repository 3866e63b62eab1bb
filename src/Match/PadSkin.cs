/*
 * Asset pairing one Pad reference with one Ball reference.
 */
namespace Titan.Match
{
	using UnityEngine;

	public class PadSkin : EditorFriendlyScriptableObject
	{
		public Pad pad;
		public Ball ball;
	}
}
