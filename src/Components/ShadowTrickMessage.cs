/*
 * Network message carrying a body's network id and a trick number; on receipt it looks the body
 * up, follows its ModelLocator to the model and plays that trick there, doing nothing if the body
 * or model is missing.
 */
using ShadowTheHedgehog.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace ShadowTheHedgehog.Components
{
    // Tells a client to play a trick on a networked body's model (see ShadowAnimator.PlayTrick)
    public class ShadowTrickMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId netId;
        int trick;

        public ShadowTrickMessage() { }

        public ShadowTrickMessage(NetworkInstanceId netId, int trick)
        {
            this.netId = netId;
            this.trick = trick;
        }

        public void OnReceived()
        {
            GameObject bodyObject = Util.FindNetworkObject(netId);
            if (bodyObject)
            {
                ModelLocator locator = bodyObject.GetComponent<ModelLocator>();
                if (locator && locator.modelTransform) ShadowAnimator.PlayTrick(locator.modelTransform, trick);
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(trick);
        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them; the parameterless constructor lets
        /// the receiver make an empty message for this to fill.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            trick = reader.ReadInt32();
        }
    }
}
