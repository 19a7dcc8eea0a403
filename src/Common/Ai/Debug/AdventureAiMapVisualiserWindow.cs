/*
 * Draws an AI debug overlay on the adventure map as a generated mesh object. A dropdown lists
 * every AiMapVisualisation value. Refresh runs from Initialize, from each change of the dropdown
 * selection, and on each new turn unless the first current team is neutral. Refresh destroys the
 * previous overlay object, builds a mesh and material for the selected visualisation, and places
 * them on a new GameObject. For the threat map it makes one texture pixel and one quad per map
 * tile, and each quad's UVs point at its own tile's pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Settings;
using Unity.Mathematics;
using UnityEngine.Rendering;
using Zenject;
using Object = UnityEngine.Object;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AdventureAiMapVisualiserWindow : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITextMeshDropdown VisualizationTypeDropdown;
        }

        private IClientAdventureFacade _clientFacade;
        private IAiThreatMapManager _threatMapManager;
        private ICartographyConverter _converter;
        private ILocalizationHandler _localizationHandler;
        private Settings _settings;
        /// <summary>
        /// At most one overlay object is alive at a time; Refresh and Dispose destroy it before it
        /// is replaced or dropped.
        /// </summary>
        private GameObject _currentGameObject;
        /// <summary>
        /// Holds the enum values in Enum.GetValues order. The dropdown options are added in that
        /// same order, so dropdown index i selects _allVisualizationTypes[i].
        /// </summary>
        private AiMapVisualisation[] _allVisualizationTypes;
        private AiMapVisualisation Visualization => _allVisualizationTypes[_settings.VisualizationTypeDropdown.DropdownValue];

        public AdventureAiMapVisualiserWindow(IClientAdventureFacade clientFacade,
                                              IAiThreatMapManager threatMapManager,
                                              ICartographyConverter converter,
                                              ILocalizationHandler localizationHandler,
                                              Settings settings)
        {
            _clientFacade = clientFacade;
            _threatMapManager = threatMapManager;
            _converter = converter;
            _localizationHandler = localizationHandler;
            _settings = settings;
            _allVisualizationTypes = (AiMapVisualisation[]) Enum.GetValues(typeof(AiMapVisualisation));
        }

        public void Initialize()
        {
            _clientFacade.Commands.OnNewTurn += HandleNewTurn;

            var options = new List<UITextMeshDropdown.Option>();
            foreach (var visualizationType in _allVisualizationTypes)
            {
                // The label comes from a localization key ending in the enum value's name; for
                // example, ThreatMap gives the key Options/AiMapVisualisation/ThreatMap.
                options.Add(new UITextMeshDropdown.Option(_localizationHandler.GetText($"Options/AiMapVisualisation/{visualizationType}"), ""));
            }
            _settings.VisualizationTypeDropdown.SetDropdownOptions(options);
            // Index 0 selects the first enum value. This is set before the change handler is
            // subscribed, and Refresh is called directly afterwards instead.
            _settings.VisualizationTypeDropdown.DropdownValue = 0;
            _settings.VisualizationTypeDropdown.OnDropdownValueChanged += HandleVisualizationTypeDropdownChanged;
            
            Refresh();
        }

        public void Dispose()
        {
            _clientFacade.Commands.OnNewTurn -= HandleNewTurn;
            _settings.VisualizationTypeDropdown.OnDropdownValueChanged -= HandleVisualizationTypeDropdownChanged;
            DestroyCurrentGameObject();
        }

        private void HandleNewTurn(OnNewTurnPayload _)
        {
            // Skips the rebuild when the first entry of CurrentTeams is neutral, so the overlay
            // keeps the map built on the last non-neutral turn.
            if (_clientFacade.Teams.CurrentTeams.First().GetIsNeutral())
            {
                return;
            }
            
            Refresh();
        }

        private void HandleVisualizationTypeDropdownChanged()
        {
            Refresh();
        }
        
        private void DestroyCurrentGameObject()
        {
            if (_currentGameObject != null)
            {
                Object.Destroy(_currentGameObject);
                _currentGameObject = null;
            }
        }

        private void Refresh()
        {
            DestroyCurrentGameObject();
            
            Mesh mesh;
            Material material;
            switch (Visualization)
            {
                case AiMapVisualisation.ThreatMap: (mesh, material) = RefreshThreatMap(); break;
                // Any selected value other than ThreatMap throws here, after the old object has
                // already been destroyed and before any new one is made.
                default: throw new NotSupportedException("Visualisation for " + Enum.GetName(typeof(AiMapVisualisation), Visualization));
            }

            // With a null mesh or material no object is created, so no overlay is shown.
            if (mesh == null || material == null)
            {
                return;
            }
            
            _currentGameObject = new GameObject($"{Enum.GetName(typeof(AiMapVisualisation), Visualization)} Visualizer");
            _currentGameObject.layer = LayerMask.NameToLayer("Lightmap");
            var meshFilter = _currentGameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            var meshRenderer = _currentGameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = material;
        }

        private (Mesh, Material) RefreshThreatMap()
        {
            var width = _clientFacade.Level.Width;
            var height = _clientFacade.Level.Height;
            var heatmapTexture = new Texture2D(width, height, TextureFormat.RGB24, false)
            {
                filterMode = FilterMode.Point
            };
            
            // Grey marks tiles with no positive threat. Every colour has zero alpha, and the RGB24
            // format stores no alpha channel.
            var defaultColor = new Color(0.5f, 0.5f, 0.5f, 0);
            var localTeamId = _clientFacade.Teams.CurrentTeams.First().Id;
            var colors = new List<Color>();
            // SetPixels fills row by row with x changing fastest, so the inner j loop is the
            // texture x and i is the row, matching the width by height texture.
            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    var threatValue = _threatMapManager.GetThreatValueFor(localTeamId, new Vector2Int(j, i));
                    // Red rises from 0.5 and blue from 0.3 as the threat value grows, while green
                    // stays 0.3. For a threat of 600, red is 0.5 + 0.5 * 600 / 1200 = 0.75 and
                    // blue is 0.3 + 0.7 * 600 / 170000, about 0.302.
                    colors.Add(threatValue > 0
                                   ? new Color(0.5f + 0.5f * threatValue / 1200, 0.3f, 0.3f + 0.7f * threatValue / 170_000, 0)
                                   : defaultColor);
                }
            }
            
            heatmapTexture.SetPixels(colors.ToArray());
            // Apply uploads the pixels set above; without it the texture would not show them when
            // rendered.
            heatmapTexture.Apply();

            var mesh = CreateMesh(width, height);

            var material = new Material(Shader.Find("Shader Graphs/SpriteUnlitShader"))
            {
                mainTexture = heatmapTexture
            };

            return (mesh, material);
        }

        private Mesh CreateMesh(int width, int height)
        {
            // 32-bit indices are needed because every tile has its own four vertices. A 128 by 128
            // map already has 65,536 vertices, one more than 16-bit indices can address.
            var mesh = new Mesh() { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };

            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            // Shifts each quad by half a unit on x and z, so a tile's quad spans from its
            // converted position minus 0.5 to plus 0.5 on both axes.
            var offset = new Vector3(-0.5f, 0, -0.5f);

            var triangleIndex = 0;
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    var pos = _converter.PointToWorld(new int2(x, y));
                    verts.Add(new Vector3(pos.x, pos.y, pos.z) + offset);
                    verts.Add(new Vector3(pos.x, pos.y, pos.z + 1) + offset);
                    verts.Add(new Vector3(pos.x + 1, pos.y, pos.z + 1) + offset);
                    verts.Add(new Vector3(pos.x + 1, pos.y, pos.z) + offset);
                    
                    // Vertices are never shared, so the indices simply count up. Each group of
                    // four forms one quad under the Quads topology set below.
                    triangles.Add(triangleIndex++);
                    triangles.Add(triangleIndex++);
                    triangles.Add(triangleIndex++);
                    triangles.Add(triangleIndex++);

                    // Col should be (x / width, y / height)
                    uvs.Add(new Vector2((x * 1f) / width, (y * 1f) / height));
                    // Tile (x, y) maps to the UV cell from x/width to (x+1)/width and from
                    // y/height to (y+1)/height. That is the pixel RefreshThreatMap filled for j =
                    // x and i = y, and point filtering shows it as one flat colour. For width 10
                    // and x = 3, u runs from 0.3 to 0.4.
                    uvs.Add(new Vector2((x * 1f) / width, (y * 1f + 1) / height));
                    uvs.Add(new Vector2((x * 1f + 1) / width, (y * 1f + 1) / height));
                    uvs.Add(new Vector2((x * 1f + 1) / width, (y * 1f) / height));
                }
            }

            mesh.vertices = verts.ToArray();
            mesh.SetIndices(triangles.ToArray(), MeshTopology.Quads, 0);
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            
            return mesh;
        }
    }
}
