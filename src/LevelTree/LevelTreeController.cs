/*
 * Scrolls a vertical level map by moving a camera, following single-touch drags and easing out
 * with decaying momentum after release. Level positions come from a repeating pattern of
 * placeholders. Each full pass through the pattern shifts up by the last placeholder's Y, and the
 * index within the pattern picks the placeholder. Start builds the capsule pool and three
 * background tiles, and FocusCurrentLevel jumps to the player's focused level. Every camera move
 * repositions the backgrounds and ends in RefreshLevelCapsules, which pulls capsules for levels
 * near the view and returns the rest to the pool. One camera unit equals 192 canvas units.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Titan.Localization;
using Titan.Managers;
using UnityEngine.EventSystems;

namespace Titan.LevelTree
{
	public class LevelTreeController : MonoBehaviour
	{
		[SerializeField] private Camera levelTreeCamera = default;
		[SerializeField] private GameObject backgroundsRoot = default;
		[SerializeField] private LevelTreeBackground backgroundTemplate = default;
		[SerializeField] private LevelTreeButtonController levelCapsuleTemplate = default;
		[SerializeField] private GameObject levelCapsulesRoot = default;
		[SerializeField] private RectTransform[] levelCapsulesPlaceholders = default;
		[SerializeField] private RectTransform[] levelTreeFBFriendSlotPlaceholders = default;
		[SerializeField] private Image comingSoonBanner = default;


		// consts

		const int NUMBER_OF_WORLDS = 22;
		const float CANVAS_OFFSET_X = 20f;
		const float CANVAS_HEIGHT = 1920f;
		const float BACKGROUND_HEIGHT = 1536f;


		// private

		private float previousPosY = 0f;
		private bool isDragging = false;
		private float previousDeltaY = 0f;


		private LevelTreeBackground[] backgrounds;
		private LevelCapsulePool levelCapsulePool;
		/// <summary>
		/// Cached camera position: x stays at the canvas offset and z at -5, and only y is changed
		/// by focusing and scrolling.
		/// </summary>
		private Vector3 levelTreeCameraPosition = new Vector3(CANVAS_OFFSET_X, 0f, -5f);


		/// <summary>
		/// Does nothing until Start has created the pool.
		/// </summary>
		public void RefreshActiveLevelTreeCapsules()
		{
			if (levelCapsulePool != null)
			{
				levelCapsulePool.RefreshActiveLevelCapsules();
			}
		}
        /// <summary>
        /// On the first enable this runs before Start, while backgrounds is still null, so focusing
        /// does nothing then; Start calls it again once setup is done.
        /// </summary>
        private void OnEnable()
        {
            FocusCurrentLevel();
        }

		#region level tree focus level capsules logic
		private void Awake()
		{
			// Pixels per unit scale with screen height over the canvas rect height, e.g. a 2400 px
			// screen and a 1920-unit rect give 1.25.
			float resolutionScale = Screen.height;
			var canvasScaler = GetComponent<CanvasScaler> ();
			var rectTransform = GetComponent<RectTransform> ();
			canvasScaler.dynamicPixelsPerUnit = resolutionScale / rectTransform.sizeDelta.y;


			// Coming Soon Banner logic
			int numOfLevels = LevelManager.Instance.NumberOfLevels;

			// Integer division runs before the multiply, so this is the position of the slot after
			// the last level: with 10 placeholders, a last Y of 2000 and 25 levels, 25/10=2 gives
			// 4000 plus placeholder[5].y. The banner then sits 600 units below that.
			float l = numOfLevels / levelCapsulesPlaceholders.Length * levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y + levelCapsulesPlaceholders[numOfLevels % levelCapsulesPlaceholders.Length].anchoredPosition.y;
			comingSoonBanner.rectTransform.anchoredPosition = new Vector2(0f, l - 600f);
		}

		private void Start()
		{
			levelCapsulePool = new LevelCapsulePool(levelCapsulesRoot.transform, levelCapsuleTemplate);

			// The template itself becomes tile 0, and only tiles 1 and 2 are clones.
			backgrounds = new LevelTreeBackground[3];
			backgrounds[0] = backgroundTemplate;

			for (int i = 1; i < backgrounds.Length; i++)
			{
				var clone = Instantiate(backgroundTemplate);
				clone.transform.SetParent(backgroundsRoot.transform, false);
				backgrounds[i] = clone;
				backgrounds[i].UpdatePosition(i, BACKGROUND_HEIGHT);
			}
			FocusCurrentLevel();
		}


        public void FocusCurrentLevel(int customLevelFocusDebug = -1)
        {
            if (backgrounds != null)
            {
				// FocusedLevelId is 1-based; this converts it to a 0-based index and clamps it to
				// at least 0.
				int levelToFocus = PlayerManager.Instance.CurrentPlayer.FocusedLevelId - 1;
				levelToFocus = Mathf.Max(levelToFocus, 0);

				// A non-negative argument overrides the player's focused level.
				if(customLevelFocusDebug >= 0)
				{
					levelToFocus = customLevelFocusDebug;
				}

                float y = levelToFocus / levelCapsulesPlaceholders.Length * levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y + levelCapsulesPlaceholders[levelToFocus % levelCapsulesPlaceholders.Length].anchoredPosition.y;
                // Converts canvas units to camera units by dividing by 192 and subtracts 5, then
                // clamps at 0; e.g. y=3840 gives 20-5=15.
                levelTreeCameraPosition.y = y / 192f - 5f;
                levelTreeCameraPosition.y = Mathf.Max(0f, levelTreeCameraPosition.y);

                levelTreeCamera.transform.position = levelTreeCameraPosition;

                // Each background tile spans 8 camera units (1536/192). The camera at y=15 gives
                // (15+5)/8=2, so tiles go to 1, 2 and 3; the minimum of 1 keeps the lower tile at
                // index 0 or above.
                int backgroundIndex = Mathf.Max(1, (int)((levelTreeCamera.transform.position.y + 5f) / 8f));
                backgrounds[0].UpdatePosition(backgroundIndex - 1, BACKGROUND_HEIGHT);
                backgrounds[1].UpdatePosition(backgroundIndex, BACKGROUND_HEIGHT);
                backgrounds[2].UpdatePosition(backgroundIndex + 1, BACKGROUND_HEIGHT);

                RefreshLevelCapsules();
            }
        }
		#endregion


		#region level tree scroll logic
		/// <summary>
		/// True only while there is at least one touch and the first touch is not over a UI element
		/// of the event system.
		/// </summary>
		private bool CanDrag()
		{
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				return Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(touch.fingerId) == false;
			}
			return false;
		}

		/// <summary>
		/// On the first drag frame only the start position is recorded. Later frames scroll by the
		/// pointer delta, and a zero delta while still held reuses half the previous delta. After
		/// release the last delta is multiplied by 0.95 each frame and keeps scrolling until its
		/// magnitude drops to 0.01 or below, and then it is zeroed.
		/// </summary>
		private void Update()
		{
			if(CanDrag())
			{ 

				if (isDragging == false)
				{
					isDragging = true;
					previousPosY = Input.mousePosition.y;
					return;
				}

				float currentPosY = Input.mousePosition.y;

				float deltaY = currentPosY - previousPosY;

				if (deltaY == 0f)
				{
					deltaY = previousDeltaY * 0.5f;
				}

				MoveCameraAndCullContent(deltaY);
				previousPosY = currentPosY;
				previousDeltaY = deltaY;
			}
			else
			{
				isDragging = false;
				if (System.Math.Abs(previousDeltaY) > 0.01f)
				{
					previousDeltaY *= 0.95f;
					MoveCameraAndCullContent(previousDeltaY);
				}
				else
				{
					previousDeltaY = 0f;
				}
			}
		}

		/// <summary>
		/// Scrolls the camera opposite to the pointer delta, and a drag of one tenth of the screen
		/// height moves one camera unit; e.g. 192 px on a 1920 px screen moves 1 unit. The upper
		/// limit is the last level's canvas Y converted to camera units minus 3.3, and the lower
		/// limit is 0.
		/// </summary>
		private void MoveCameraAndCullContent(float deltaY)
		{
			// get max level Y position
			float y = (LevelManager.Instance.NumberOfLevels - 1) / levelCapsulesPlaceholders.Length * levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y + levelCapsulesPlaceholders[(LevelManager.Instance.NumberOfLevels - 1) % levelCapsulesPlaceholders.Length].anchoredPosition.y;
			y = y / 192f - 3.3f;


			levelTreeCameraPosition.y -= deltaY / (Screen.height * 0.1f);
			levelTreeCameraPosition.y = Mathf.Clamp(levelTreeCameraPosition.y, 0f, y);

			levelTreeCamera.transform.position = levelTreeCameraPosition;

			int backgroundIndex = Mathf.Max(1, (int)((levelTreeCamera.transform.position.y + 5f) / 8f));
			backgrounds[0].UpdatePosition(backgroundIndex - 1, BACKGROUND_HEIGHT);
			backgrounds[1].UpdatePosition(backgroundIndex, BACKGROUND_HEIGHT);
			backgrounds[2].UpdatePosition(backgroundIndex + 1, BACKGROUND_HEIGHT);

			RefreshLevelCapsules();
		}


		/// <summary>
		/// The kept window is the visible canvas band (camera y times 192, plus 1920) widened by
		/// 600 units on both sides, with the lower edge clamped at 0. The loop starts at the first
		/// level of the pattern repetition containing minY. row walks the placeholders, col counts
		/// repetitions from there, and ids handed to capsules are 1-based. cullMin and cullMax
		/// record the first and last ids in the window. If no level falls inside, both stay -1, and
		/// every active capsule is returned to the pool.
		/// </summary>
		private void RefreshLevelCapsules()
		{
			// get canvas scaler height
			float canvasY = levelTreeCameraPosition.y * 0.1f * CANVAS_HEIGHT;

			float minY = Mathf.Max(0f, canvasY - 600f);
			float maxY = canvasY + 1920f + 600f;

			int numOfLevels = LevelManager.Instance.NumberOfLevels;

			// E.g. minY 4100 with a last placeholder Y of 2000 gives set 2, so with 10
			// placeholders the scan starts at level index 20.
			int levelSet = (int)minY / (int)levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y;
			int levelId = levelSet * levelCapsulesPlaceholders.Length;

			float yPos = 0f;
			int row = 0;
			int col = 0;

			int cullMin = -1;
			int cullMax = -1;

			bool isFirst = false;

			for (; levelId < numOfLevels; levelId++)
			{
				levelSet = (int)minY / (int)levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y;

				levelSet += col;
				yPos = levelSet * levelCapsulesPlaceholders[levelCapsulesPlaceholders.Length - 1].anchoredPosition.y + levelCapsulesPlaceholders[row].anchoredPosition.y;

				// level button
				if (yPos < maxY && yPos > minY)
				{
					cullMax = levelId + 1;

					if (isFirst == false)
					{
						isFirst = true;
						cullMin = levelId + 1;
					}

					// Levels already showing a capsule keep it, so scrolling only pulls capsules
					// for levels newly entering the window.
					if (levelCapsulePool.IsCapsuleActive(levelId + 1) == false)
					{
						LevelTreeButtonController controller = levelCapsulePool.Pull();
						controller.SetPositionAndId(new Vector2(levelCapsulesPlaceholders[row].anchoredPosition.x, yPos), levelTreeFBFriendSlotPlaceholders[row], levelId + 1);

						// Links the new capsule with any active capsules whose ids are one lower
						// or one higher.
						levelCapsulePool.ConnectCapsuleWithNeighbours(controller);
					}
				}
				row++;
				if (row == levelCapsulesPlaceholders.Length)
				{
					row = 0;
					col++;
				}
			}

			levelCapsulePool.ClearCulledCapsules(cullMin, cullMax);
		}


		/// <summary>
		/// Recycles capsule buttons: inactive ones wait on a stack, and active ones are tracked in
		/// a list so they can be found by level id, linked and culled.
		/// </summary>
		private class LevelCapsulePool
		{
			private Stack<LevelTreeButtonController> levelCapsulePool;
			private List<LevelTreeButtonController> activeLevelCapsules;
			private LevelTreeButtonController template;
			private Transform rootPosition;

			public LevelCapsulePool(Transform rootPosition, LevelTreeButtonController template)
			{
				this.rootPosition = rootPosition;
				this.template = template;
				levelCapsulePool = new Stack<LevelTreeButtonController>(10);
				activeLevelCapsules = new List<LevelTreeButtonController>(10);
			}

			/// <summary>
			/// Unlinks, hides and stacks the capsule, then drops it from the active list.
			/// </summary>
			public void Put(LevelTreeButtonController buttonController)
			{
				buttonController.DisconnectFromNeighbors();
				buttonController.gameObject.SetActive(false);

				levelCapsulePool.Push(buttonController);
				activeLevelCapsules.Remove(buttonController);
			}

			/// <summary>
			/// Reuses a stacked capsule when one exists; otherwise instantiates the template under
			/// the root. Either way the capsule is added to the active list.
			/// </summary>
			public LevelTreeButtonController Pull()
			{
				LevelTreeButtonController controller = null;
				if (levelCapsulePool.Count > 0)
				{
					controller = levelCapsulePool.Pop();
					controller.gameObject.SetActive(true);
				}
				else
				{
					controller = GameObject.Instantiate(template);
					controller.transform.SetParent(rootPosition, false);
				}
				activeLevelCapsules.Add(controller);

				return controller;
			}

			public bool IsCapsuleActive(int levelId)
			{
				for (int i = 0; i < activeLevelCapsules.Count; i++)
				{
					if (activeLevelCapsules[i].LevelId == levelId)
					{
						return true;
					}
				}

				return false;
			}

			public void RefreshActiveLevelCapsules()
			{
				for (int i = 0; i < activeLevelCapsules.Count; i++)
				{
					activeLevelCapsules[i].RefreshValues();
				}
			}

			/// <summary>
			/// When an active capsule has the id just below, the new capsule links to it with true
			/// and it links back with false; for the id just above, the flags are reversed.
			/// </summary>
			public void ConnectCapsuleWithNeighbours(LevelTreeButtonController capsule)
			{
				int id = 0;
				for (int index = 0; index < activeLevelCapsules.Count; index++)
				{
					id = activeLevelCapsules[index].LevelId;
					if(id + 1 == capsule.LevelId)
					{
						capsule.ConnectWithNeighbour(activeLevelCapsules[index], true);
						activeLevelCapsules[index].ConnectWithNeighbour(capsule, false);
						continue;
					}
					else if(id - 1 == capsule.LevelId)
					{
						capsule.ConnectWithNeighbour(activeLevelCapsules[index], false);
						activeLevelCapsules[index].ConnectWithNeighbour(capsule, true);
						continue;
					}
				}
			}

			/// <summary>
			/// The range is inclusive. Put removes the item from the list being scanned, so i steps
			/// back to avoid skipping the item that shifts into its place.
			/// </summary>
			public void ClearCulledCapsules(int minLevelId, int maxLevelId)
			{
				int id = 0;
				for (int i = 0; i < activeLevelCapsules.Count; i++)
				{
					id = activeLevelCapsules[i].LevelId;
					if(id < minLevelId || id > maxLevelId)
					{
						Put(activeLevelCapsules[i]);
						i--;
					}
				}
			}
		}

		#endregion
	}
}
