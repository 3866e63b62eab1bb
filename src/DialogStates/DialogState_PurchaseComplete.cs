/*
 * Shows the rewards of a completed purchase. On entry every reward visual is hidden, and
 * SetRewardPositions then turns on and places only the visuals that match the purchased rewards,
 * choosing a layout by how many rewards there are. Positions come from a table built in Awake, so
 * Awake must run before SetRewardPositions. The OK button sends a Close action, which
 * HandleUiEvent passes to the game manager to close the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Ui;
using Titan.Managers;

namespace Titan.DialogStates
{
	public class DialogState_PurchaseComplete : DialogState
	{
		[SerializeField]
		private UiButton btn_ok;
		[SerializeField]
		private Image img_coin;
		[SerializeField]
		private Image img_gem;
		[SerializeField]
		private Image img_special;
		[SerializeField]
		private Text txt_coinAmount;
		[SerializeField]
		private Text txt_gemAmount;
		[SerializeField]
		private Text txt_gunAmount;
		[SerializeField]
		private Text txt_wreckingballAmount;
		[SerializeField]
		private Text txt_fireballAmount;
		[SerializeField]
		private GameObject boosters;

		/// <summary>
		/// Local positions indexed by layout slot; filled in Awake and read only by
		/// SetRewardPositions.
		/// </summary>
		private Vector3[] imgPositions;

		public DialogState_PurchaseComplete ()
		{
		}

		enum DialogAction_PurchaseComplete
		{
			Close
		}

		protected override void Awake ()
		{
			base.Awake ();
			btn_ok.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_PurchaseComplete.Close);
			// Five slots: index 0 serves the layout for up to two rewards, 4 the three-reward
			// layout, and 1 to 3 the four-reward layout.
			imgPositions = new Vector3[5];
			imgPositions [0] = new Vector3 (-110f, 0f, 0f);
			imgPositions [1] = new Vector3 (-100, -50, 0);
			imgPositions [2] = new Vector3 (-100, -175, 0);
			imgPositions [3] = new Vector3 (0, +56, 0);
			imgPositions [4] = new Vector3 (-92, +46, 0);
		}

		public override void OnEnterDialogState ()
		{
			// Hiding every visual clears whatever an earlier purchase turned on; a
			// SetRewardPositions call made before entry would be undone here.
			img_coin.gameObject.SetActive (false);
			img_gem.gameObject.SetActive (false);
			img_special.gameObject.SetActive (false);
			boosters.SetActive (false);

			base.OnEnterDialogState ();
		}

		public override void HandleUiEvent (object data)
		{
			if (data is DialogAction_PurchaseComplete) {
				DialogAction_PurchaseComplete action = (DialogAction_PurchaseComplete)data;
				switch (action) {
				case DialogAction_PurchaseComplete.Close:
					{
						GameManager.Instance.CloseCurrentDialog ();
						break;
					}
				}
			}
		}

		/// <summary>
		/// The layout follows iapRewards.Length: 0 to 2 uses slot 0, 3 uses slot 4 for gems, and 4
		/// uses slots 1 to 3; longer arrays change nothing, and a null array throws on Length.
		/// Reward types a branch doesn't test are skipped.
		/// </summary>
		public void SetRewardPositions (IapReward[] iapRewards)
		{
			if (iapRewards.Length <= 2) {
				for (int i = 0; i < iapRewards.Length; i++) {
					if (iapRewards [i].type == IapRewardType.CurrencySecondary) {
						img_gem.transform.localPosition = imgPositions [0];
						txt_gemAmount.text = "x " + iapRewards [i].value;
						img_gem.gameObject.SetActive (true);
					} else if (iapRewards [i].type == IapRewardType.EachBooster1x) {
						// One value fills all three booster counters; a value of 2 shows "2" on
						// each, without the "x " prefix that currency amounts get.
						boosters.SetActive (true);
						txt_gunAmount.text = iapRewards [i].value.ToString ();
						txt_wreckingballAmount.text = iapRewards [i].value.ToString ();
						txt_fireballAmount.text = iapRewards [i].value.ToString ();
					} else if (iapRewards [i].type == IapRewardType.CurrencyPrimary) {
						// Coin and gem both use slot 0 here, so if a two-reward purchase holds
						// both they sit at the same position.
						img_coin.transform.localPosition = imgPositions [0];
						txt_coinAmount.text = "x " + iapRewards [i].value;
						img_coin.gameObject.SetActive (true);
					}
				}
				return;
			} else if (iapRewards.Length == 3) {
				// In the three-reward layout only gems and boosters are matched, so a
				// primary-currency reward stays hidden.
				for (int i = 0; i < iapRewards.Length; i++) {
					if (iapRewards [i].type == IapRewardType.CurrencySecondary) {
						img_gem.transform.localPosition = imgPositions [4];
						txt_gemAmount.text = "x " + iapRewards [i].value;
						img_gem.gameObject.SetActive (true);
					} else if (iapRewards [i].type == IapRewardType.EachBooster1x) {
						boosters.SetActive (true);
						txt_gunAmount.text = iapRewards [i].value.ToString ();
						txt_wreckingballAmount.text = iapRewards [i].value.ToString ();
						txt_fireballAmount.text = iapRewards [i].value.ToString ();
					}
				}
				return;
			} else if (iapRewards.Length == 4) {
				for (int i = 0; i < iapRewards.Length; i++) {
					if (iapRewards [i].type == IapRewardType.CurrencySecondary) {
						img_gem.transform.localPosition = imgPositions [1];
						txt_gemAmount.text = "x " + iapRewards [i].value;
						img_gem.gameObject.SetActive (true);
					} else if (iapRewards [i].type == IapRewardType.CurrencyPrimary) {
						img_coin.transform.localPosition = imgPositions [2];
						txt_coinAmount.text = "x " + iapRewards [i].value;
						img_coin.gameObject.SetActive (true);
					} else if (iapRewards [i].type == IapRewardType.PaddleMagnetic) {
						// The special image is placed and shown but gets no amount text.
						img_special.transform.localPosition = imgPositions [3];
						img_special.gameObject.SetActive (true);
					}
				}
				return;
			}
		}
	}
}
