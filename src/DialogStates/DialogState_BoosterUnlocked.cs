/*
 * The dialog that Home opens when a booster unlocks (1 the shooting pad at level 8, 2 the wrecking ball
 * at level 19, 3 the fireball at level 25): the booster's picture, name and description, and one button
 * that closes it.
 */
using Titan.Localization;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.DialogStates
{
	public class DialogState_BoosterUnlocked : DialogState
	{
		[SerializeField] UiButton btn_ok;
		[SerializeField] Text txt_boosterName;
		[SerializeField] Text txt_boosterDescription;
		[SerializeField] Image booster;
		[SerializeField] Sprite sprite_shootingPad;
		[SerializeField] Sprite sprite_wreckingBall;
		[SerializeField] Sprite sprite_fireBall;

		static readonly string[] BOOSTER_NAMES = { "BOOSTER_GUN_CAPS", "BOOSTER_WRECKING_BALL_CAPS", "BOOSTER_FIREBALL_CAPS" };
		static readonly string[] BOOSTER_DESCRIPTIONS = { "BOOSTER_DESCRIPTION_GUN", "BOOSTER_DESCRIPTION_WRECKING_BALL", "BOOSTER_DESCRIPTION_FIREBALL" };

		static int boosterType = 1;

		enum DialogAction_BoosterUnlocked
		{
			Ok
		}

		public static void SetBoosterType(int type)
		{
			boosterType = type;
		}

		protected override void Awake()
		{
			base.Awake();
			btn_ok.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_BoosterUnlocked.Ok);
		}

		public override void OnEnterDialogState()
		{
			base.OnEnterDialogState();
			int index = Mathf.Clamp(boosterType, 1, 3) - 1;
			txt_boosterName.text = LocalizationManager.Get(BOOSTER_NAMES[index]);
			txt_boosterDescription.text = LocalizationManager.Get(BOOSTER_DESCRIPTIONS[index]);
			booster.sprite = index == 0 ? sprite_shootingPad : index == 1 ? sprite_wreckingBall : sprite_fireBall;
		}

		public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_BoosterUnlocked)
			{
				GameManager.Instance.CloseCurrentDialog();
			}
		}
	}
}
