/* Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text) and mesh effects
   (BaseMeshEffect, VertexHelper, UIVertex): they keep the values set on them; nothing is drawn. */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	public class TextGenerator
	{
		public int lineCount { get; internal set; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		[SerializeField] protected Material m_Material;

		/* With none set, each graphic gets its own blank default material, as Unity hands out its default one. */
		public virtual Material material
		{
			get
			{
				if (m_Material == null)
					m_Material = new Material();
				return m_Material;
			}
			set { m_Material = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual void SetVerticesDirty() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;

		public virtual void SetNativeSize() { }
	}

	public class RawImage : MaskableGraphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public Font font;

		/* As in Unity, a null text is kept as "". */
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		/* No layout here: one line per line break of the text. */
		public TextGenerator cachedTextGenerator
		{
			get { return new TextGenerator { lineCount = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length }; }
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public Graphic graphic { get { return GetComponent<Graphic>(); } }

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class VertexHelper
	{
		readonly List<UIVertex> verts = new List<UIVertex>();

		public int currentVertCount { get { return verts.Count; } }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }
	}
}
