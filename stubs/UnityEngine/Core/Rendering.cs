/* Stand-in for UnityEngine's Camera, renderers, MeshFilter and ParticleSystem: they keep the values set on them and draw nothing; the camera maps screen and world orthographically. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Camera always maps orthographically along z, using its position, orthographicSize and the
	/// Screen size and ignoring its rotation; Unity also handles perspective cameras and a rotated
	/// camera.
	/// </summary>
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float h = Math.Max(Screen.height, 1), w = Math.Max(Screen.width, 1);
			return new Vector3(c.x + (p.x / w - 0.5f) * 2f * orthographicSize * aspect, c.y + (p.y / h - 0.5f) * 2f * orthographicSize, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width, ((p.y - c.y) / (2f * orthographicSize) + 0.5f) * Screen.height, p.z - c.z);
		}
	}

	public class Renderer : Component
	{
		[NonSerialized] bool ownMaterial;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }

		/* This renderer's own copy of its material, made on first use, as Unity does. */
		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					sharedMaterial = sharedMaterial == null ? new Material() : Instantiate(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		/* World-space bounds: the local size scaled by the transform, centred on its position. */
		public Bounds bounds { get { return new Bounds(transform.position, Transform.Mul(LocalSize(), transform.lossyScale)); } }
		/// <summary>
		/// MeshRenderer and other plain renderers give a unit box whatever the mesh, where Unity
		/// uses the mesh's own bounds.
		/// </summary>
		internal virtual Vector3 LocalSize() { return new Vector3(1f, 1f, 1f); }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public bool flipX { get; set; }
		internal override Vector3 LocalSize() { return sprite == null ? new Vector3(0f, 0f, 0f) : sprite.bounds.size; }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class LineRenderer : Renderer
	{
		readonly Vector3[] points = new Vector3[2];
		public Color startColor { get; set; }
		public Color endColor { get; set; }
		public float widthMultiplier { get; set; } = 1f;
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public void Clear() { }
	}

	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		[SerializeField] float duration = 1f;
		[SerializeField] bool loop;
		Color startColor = new Color(1f, 1f, 1f, 1f);
		float playedAt = -1f;

		public MainModule main { get { return new MainModule(this); } }
		public bool isPlaying { get { return IsAlive(true); } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { playedAt = Time.time; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { playedAt = -1f; }
		/// <summary>
		/// A system is alive only from Play until its duration ends or Stop is called; Unity stays
		/// alive while emitted particles remain.
		/// </summary>
		public bool IsAlive(bool withChildren) { return playedAt >= 0f && (loop || Time.time < playedAt + duration); }

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public MinMaxGradient startColor
			{
				get { return new MinMaxGradient(system.startColor); }
				set { system.startColor = value.color; }
			}
		}

		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}
	}
}
