/*
 * Builds a panel of slider and dropdown options and keeps them in step across a networked game. On
 * the host, each control change packs every control's string value, in the order added, into an
 * OptionsSync and sends it to all clients as JSON. On a client the controls are disabled; on Start
 * it sends an empty message to ask for the current state, and it applies each snapshot by
 * position. Messages are keyed by "OPT_" plus _identifier, so several views can share a
 * connection. Host and clients must add the same controls in the same order, since values are
 * matched only by index.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu
{
    public class OptionsView : MonoBehaviour
    {
        private const string MSG_IDENTIFIER = "OPT_";

        [SerializeField] private string _identifier = "options";
        [SerializeField] private OptionsSliderView _sliderPrefab;
        [SerializeField] private OptionsDropdownView _dropdownPrefab;
        /// <summary>
        /// Order of addition is the order values are sent and applied in.
        /// </summary>
        private List<IOptionsComponent> _components = new List<IOptionsComponent>();
        [Inject] private ILavaNetManager _lavanetManager;
        [Inject] private IJsonSerializer _serializer;
        /// <summary>
        /// Only one of _server and _client is set in Start, depending on whether this game is
        /// hosting.
        /// </summary>
        private INetworkServer _server;
        private INetworkClient _client;

        [Serializable]
        public class OptionsSync
        {
            public List<string> Values = new List<string>();
        }

        private void Start()
        {
            // The prefabs act as hidden templates; each added control is a clone that is switched
            // on separately.
            _sliderPrefab.gameObject.SetActive(false);
            _dropdownPrefab.gameObject.SetActive(false);

            if (_lavanetManager.currentGame.isHosting)
            {
                _server = _lavanetManager.currentGame.server.Context.GetInstance<INetworkServer>();
                _server.onMessageReceived += HandleMessageRecievedOnServer;
            }
            else
            {
                _client = _lavanetManager.currentGame.client.Context.GetInstance<INetworkClient>();
                _client.onMessageReceived += HandleMessageRecievedOnClient;

                // An empty-data request. The host answers by broadcasting a full snapshot.
                _client.Send(new NetworkMessage(GetIdentifier(), ""));
            }
        }

        public IOptionsComponent<int> AddSlider(string label, int value, MinMax minMax)
        {
            var slider = (Instantiate(_sliderPrefab)).GetComponent<OptionsSliderView>();
            // SetParent keeps world scale by default, so local scale is reset to one afterwards.
            slider.transform.SetParent(transform);
            slider.transform.localScale = Vector3.one;
            slider.gameObject.SetActive(true);

            // Only the host can operate the control; clients receive values from the host instead.
            slider.Setup(value, label, minMax, _lavanetManager.currentGame.isHosting);
            AddComponent(slider);
            return slider;
        }

        public IOptionsComponent<int> AddDropdown(string label, int value, List<string> options)
        {
            var dropdown = (Instantiate(_dropdownPrefab)).GetComponent<OptionsDropdownView>();
            dropdown.transform.SetParent(transform);
            dropdown.transform.localScale = Vector3.one;
            dropdown.gameObject.SetActive(true);

            dropdown.Setup(value, label, options, _lavanetManager.currentGame.isHosting);
            AddComponent(dropdown);
            return dropdown;
        }

        private void AddComponent(IOptionsComponent component)
        {
            _components.Add(component);

            // Only the host reacts to control changes; clients just apply what they receive.
            if(_lavanetManager.currentGame.isHosting)
            {
                component.OnChanged += HandleComponentChanged;
            }
        }

        /// <summary>
        /// Sends the full state of all controls, not just the one that changed, so a client can
        /// apply it from scratch.
        /// </summary>
        private void HandleComponentChanged()
        {
            var sync = new OptionsSync();
            foreach(var component in _components)
            {
                sync.Values.Add(component.StringValue);
            }

            var json = _serializer.ToJson(sync);
            var msg = new NetworkMessage(GetIdentifier(), json);
            _server.SendAll(msg);
        }

        private void OnDestroy()
        {
            // Component handlers were only subscribed on the host, so they are removed only when
            // _server is set.
            if (_server !=  null)
            {
                foreach(var component in _components)
                {
                    component.OnChanged -= HandleComponentChanged;
                }

                _server.onMessageReceived -= HandleMessageRecievedOnServer;
            }

            if(_client != null)
            {
                _client.onMessageReceived -= HandleMessageRecievedOnClient;
            }

            _components.Clear();
        }

        private void HandleMessageRecievedOnServer(int clientID, NetworkMessage msg)
        {
            if (msg.Identifier == GetIdentifier())
            {
                // A request from any client causes a broadcast to every client, not only a reply
                // to the sender.
                HandleComponentChanged();
            }
        }

        private void HandleMessageRecievedOnClient(NetworkMessage msg)
        {
            if (msg.Identifier == GetIdentifier())
            {

                var sync = _serializer.FromJson<OptionsSync>(msg.Data);
                // The value at index i goes to the control at index i, and the StringValue setter
                // parses it back to an int.
                for(int i = 0; i < sync.Values.Count; i++)
                {
                    _components[i].StringValue = sync.Values[i];
                }
            }
        }

        private string GetIdentifier()
        {
            return MSG_IDENTIFIER + _identifier;
        }
    }
}
