/*
 * Builds the Unity objects used to draw grid overlays. CreateGameObject and CreateRenderer parent
 * objects and shift them by half a cell, and the line helpers make path LineRenderers.
 * GridRenderer keeps one byte per grid cell: callers SetValue or Clear, then Render. Render
 * inverts and optionally upscales the bytes into an Alpha8 texture, runs it three times through
 * the process material into a render texture, and the render material samples that on one flat
 * quad covering width by height world units.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Grid.Rendering
{
	public static class GridUtils
	{
		public static GameObject CreateGameObject(Transform parent, string name)
		{
			var gameObject = new GameObject(name);
			gameObject.transform.SetParent(parent);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;

			// SetupGameObject replaces the zero position with (-0.5, 0, -0.5). With a quad
			// spanning 0 to width, cell i then covers i-0.5 to i+0.5, centred on integer
			// coordinates.
			SetupGameObject(gameObject);

			return gameObject;
		}

		static void SetupGameObject(GameObject gameObject)
		{
			gameObject.transform.localScale = new Vector3(1, 1, 1);
			gameObject.transform.localPosition = new Vector3(-.5f, 0, -.5f);
		}

		public static GridRenderer CreateRenderer(
			int width,
			int height,
			GameObject gameObject,
			int scale,
			Material processMaterial,
			Material renderMaterial)
		{
			var gridRenderer = new GridRenderer(width, height, scale, processMaterial, renderMaterial);
			gameObject.AddComponent<MeshFilter>().mesh = gridRenderer.Mesh;
			gameObject.AddComponent<MeshRenderer>().materials = gridRenderer.Materials;

			SetupGameObject(gameObject);

			return gridRenderer;
		}

		public static LineRenderer CreateLine(Transform parent, LineSettings settings, int renderQueue)
		{
			var gameObject = new GameObject("Path");
			gameObject.transform.SetParent(parent);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;

			var line = gameObject.AddComponent<LineRenderer>();
			// Shader.Find returns null when the shader is not in the build, so Hidden/GridPath has
			// to be included for this material to be created.
			line.material = new Material(Shader.Find("Hidden/GridPath"))
			{
				mainTexture = settings.Texture,
				renderQueue = renderQueue,
				mainTextureScale = new Vector2(settings.TextureRepetitions, 1)
			};
			line.startWidth = line.endWidth = settings.Thickness;
			line.textureMode = settings.TextureMode;
			line.useWorldSpace = false;
			line.numCapVertices = settings.NumCapVertices;

			return line;
		}

		public static LineRenderer CreateLineFlat(Transform parent, LineSettings settings, int renderQueue)
		{
			var line = CreateLine(parent, settings, renderQueue);
			// With a 90-degree X rotation, local Z points straight down, so TransformZ alignment
			// makes the line lie flat. World-space positions replace the local-space setting from
			// CreateLine.
			line.transform.localRotation = Quaternion.Euler(90, 0, 0);
			line.useWorldSpace = true;
			line.alignment = LineAlignment.TransformZ;

			return line;
		}

		[Serializable]
		public class LineSettings
		{
			public UnityEngine.Texture Texture;
			public float Thickness = 1f;
			public LineTextureMode TextureMode = LineTextureMode.Tile;
			/// <summary>
			/// Sets the material's horizontal texture scale, so with Tile mode the texture repeats
			/// this many times per unit of line length.
			/// </summary>
			public float TextureRepetitions = 4;
			public int NumCapVertices = 8;
		}

		public class GridRenderer : IDisposable
		{
			int _scale;
			Texture _texture;
			RenderTexture _renderTexture;
			Mesh _mesh;

			int _width;
			int _height;

			/// <summary>
			/// _bytes holds width * height cell values; _scaledBytes holds the scale-squared larger
			/// pixel buffer sent to the texture.
			/// </summary>
			byte[] _bytes;
			byte[] _scaledBytes;

			public UnityEngine.Mesh Mesh => _mesh.Get();
			public Material[] Materials { get; private set; }

			public GridRenderer(int width, int height, int scale, Material processMaterial, Material renderMaterial)
			{
				_scale = scale;

				Materials = new[] { renderMaterial };

				var width2 = width * _scale;
				var height2 = height * _scale;
				_texture = new Texture(width2, height2);
				_renderTexture = new RenderTexture(width2, height2, processMaterial);
				// The mesh stays in cell units; only the textures are multiplied by scale.
				_mesh = new Mesh(width, height);
				// The visible material samples the processed render texture, not the raw byte
				// texture.
				renderMaterial.mainTexture = _renderTexture.Get();

				_bytes = new byte[width * height];
				_scaledBytes = new byte[width2 * height2];

				_width = width;
				_height = height;
			}

			/// <summary>
			/// Zeroes cell values only; nothing changes on screen until Render runs.
			/// </summary>
			public void Clear()
			{
				Array.Clear(_bytes, 0, _bytes.Length);
			}

			public void Render()
			{
				// At scale 1 both buffers have equal length, so a straight copy suffices.
				if (_scale == 1)

					Copy();
				else
					CopyScaled();

				// Alpha8 uses one byte per pixel, so the buffer length matches width2 * height2
				// exactly.
				_texture.LoadBytes(_scaledBytes);

				_renderTexture.ApplyTexture(_texture.Get());
			}

			void Copy()
			{
				for (var i = 0; i < _scaledBytes.Length; i++)
				{
					// Values are inverted: a cell set to 0 becomes 255 in the texture, and 255
					// becomes 0.
					_scaledBytes[i] = (byte)(255 - _bytes[i]);
				}
			}

			/// <summary>
			/// Nearest-neighbour upscale in row-major order. With _width 2 and scale 2, output
			/// pixel (x 3, y 1) reads source index 1 / 2 * 2 + 3 / 2 = 1.
			/// </summary>
			void CopyScaled()
			{
				var factor = _scale; // scale factor
				int width = _width * factor; // final width of new array
				int height = _height * factor; // final height of new array

				int _y; // caches Y / _scale
				int _x; // caches X / _scale
				int _p2; // caches the original array index
				var cnt = 0; // new array index (scaled array index)

				for (var y = 0; y < height; y++) // y loop
				{
					_y = y / factor * _width; // update cache Y
					for (var x = 0; x < width; x++) // x loop
					{
						_x = x / factor; // update cache X
						_p2 = _y + _x; // find original array index (with cached values)
						_scaledBytes[cnt++] = (byte)(255 - _bytes[_p2]);
					}
				}
			}

			/// <summary>
			/// Row-major, matching CopyScaled. x must stay below width, since a larger x with an
			/// in-range index writes into a later row.
			/// </summary>
			public void SetValue(int x, int y, byte value)
			{
				_bytes[y * _width + x] = value;
			}

			public void Dispose()
			{
				_texture.Dispose();
				_renderTexture.Dispose();
				_mesh.Dispose();
			}
		}

		/// <summary>
		/// Single-channel 8-bit texture without mipmaps, filtered bilinearly so upscaled cell edges
		/// blend.
		/// </summary>
		class Texture : IDisposable
		{
			Texture2D _texture;
			public Texture(int width, int height)
			{
				_texture = new Texture2D(width, height, TextureFormat.Alpha8, false)
				{
					filterMode = FilterMode.Bilinear
				};
			}

			public void LoadBytes(byte[] bytes)
			{
				// A null or empty buffer leaves the texture unchanged.
				if (bytes == null || bytes.Length == 0)
					return;

				_texture.LoadRawTextureData(bytes);
				// Apply uploads the loaded bytes to the GPU so the following blit sees them.
				_texture.Apply();
			}

			public UnityEngine.Texture Get()
			{
				return _texture;
			}

			public void Dispose()
			{
				if (_texture != null)
				{
					UnityEngine.Object.Destroy(_texture);
				}
			}
		}

		class RenderTexture : IDisposable
		{
			UnityEngine.RenderTexture _renderTexture;
			Material _material;
			int _width;
			int _height;

			public RenderTexture(int width, int height, Material material)
			{
				_width = width;
				_height = height;

				// The third argument requests a 32-bit depth buffer.
				_renderTexture = new UnityEngine.RenderTexture(_width, _height, 32)
				{
					filterMode = FilterMode.Bilinear
				};

				_material = material;
			}

			public void ApplyTexture(UnityEngine.Texture texture)
			{
				// Temporaries come from Unity's pool and are returned below, so repeated renders
				// do not allocate new targets.
				var tempTexture1 = UnityEngine.RenderTexture.GetTemporary(_width, _height, 32);
				var tempTexture2 = UnityEngine.RenderTexture.GetTemporary(_width, _height, 32);

				// Blit the first texture to the temporary render texture 1
				Graphics.Blit(texture, tempTexture1, _material);

				// Blit the first temporary render texture to the temporary render texture 2
				Graphics.Blit(tempTexture1, tempTexture2, _material);

				// Blit the temporary render texture 2 to the render texture
				Graphics.Blit(tempTexture2, _renderTexture, _material);

				UnityEngine.RenderTexture.ReleaseTemporary(tempTexture1);
				UnityEngine.RenderTexture.ReleaseTemporary(tempTexture2);
			}

			public UnityEngine.RenderTexture Get()
			{
				return _renderTexture;
			}

			public void Dispose()
			{
				if (_renderTexture != null)
				{
					// Release frees the GPU memory before the object itself is destroyed.
					_renderTexture.Release();
					UnityEngine.Object.Destroy(_renderTexture);
				}
			}
		}

		class Mesh
		{
			UnityEngine.Mesh _mesh;

			public Mesh(int width, int height)
			{
				var vertices = new Vector3[4];
				var texCoords = new Vector2[4];
				var indices = new int[6];
				// Raises the quad 0.3 units above y = 0.
				var height1 = 0.3f;

				vertices[0] = new Vector3(0, height1, 0);
				vertices[1] = new Vector3(0, height1, height);
				vertices[2] = new Vector3(width, height1, height);
				vertices[3] = new Vector3(width, height1, 0);

				// UVs span 0 to 1 across the whole grid, so one texture covers every cell.
				texCoords[0] = new Vector2(0, 0);
				texCoords[1] = new Vector2(0, 1);
				texCoords[2] = new Vector2(1, 1);
				texCoords[3] = new Vector2(1, 0);

				// Triangles 0-1-2 and 0-2-3 wind clockwise when seen from above, which Unity
				// treats as front-facing, so the quad faces upward.
				indices[0] = 0;
				indices[1] = 1;
				indices[2] = 2;

				indices[3] = 0;
				indices[4] = 2;
				indices[5] = 3;

				_mesh = new UnityEngine.Mesh
				{
					vertices = vertices,
					triangles = indices,
					uv = texCoords
				};
				_mesh.RecalculateNormals();
				_mesh.RecalculateBounds();
			}

			public UnityEngine.Mesh Get()
			{
				return _mesh;
			}

			/// <summary>
			/// Only drops the reference; the UnityEngine.Mesh object itself is not destroyed here.
			/// </summary>
			public void Dispose()
			{
				_mesh = null;
			}
		}
	}
}
