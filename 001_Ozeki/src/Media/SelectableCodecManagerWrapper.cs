/*
 * Keeps a registry of codec factories, indexed both by payload number and by codec description,
 * plus a separate set of enabled descriptions. A subclass fills the registry through
 * AddCodecFactory. Callers then switch codecs on or off by payload or by description, and ask for
 * factories, descriptions, fmtp strings or new codec instances. Enable and disable act only on
 * registered descriptions. GetEnabledCodecFactory also has a name-based fallback that can register
 * and enable new descriptions as it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
namespace Ozeki.Media
{
    public class SelectableCodecManagerWrapper : ICodecFactoryManager
    {
        /// <summary>
        /// Filled only by AddCodecFactory, so descriptions added by the name fallback in
        /// GetEnabledCodecFactory never show up here or in GetCodecs.
        /// </summary>
        private Dictionary<int, CodecDescription> CodecPayloads;
        /// <summary>
        /// Stores, for each description, the payload it was registered under and its factory. Every
        /// lookup depends on how CodecDescription defines equality.
        /// </summary>
        private Dictionary<CodecDescription, OzTuple<int, ICodecFactory>> RegisteredCodecFactories;
        private HashSet<CodecDescription> enabledCodecs;
        /// <summary>
        /// Grows in registration order, with each media type stored once.
        /// </summary>
        private List<MediaType> supportedMediaTypes;

        public SelectableCodecManagerWrapper()
        {
            RegisteredCodecFactories = new Dictionary<CodecDescription, OzTuple<int, ICodecFactory>>();
            enabledCodecs = new HashSet<CodecDescription>();
            CodecPayloads = new Dictionary<int, CodecDescription>();
            supportedMediaTypes = new List<MediaType>();
        }
        /// <summary>
        /// Registration is skipped if the payload is already taken or an equal description already
        /// exists, so the first factory registered wins. A description reporting payload type -1
        /// takes the payload argument: a factory returning -1, registered at 8, is stored with
        /// CodecPayloadType 8. A new codec starts disabled.
        /// </summary>
        protected void AddCodecFactory(int payload, ICodecFactory factory)
        {
            if (CodecPayloads.ContainsKey(payload))
                return;

            var codec = factory.CreateDescription();

            if (codec.CodecPayloadType == -1)
                codec.CodecPayloadType = payload;

            if (RegisteredCodecFactories.ContainsKey(codec))
                return;

            CodecPayloads.Add(payload, codec);
            RegisteredCodecFactories.Add(codec, new OzTuple<int, ICodecFactory>(payload, factory));

            if (!supportedMediaTypes.Contains(codec.MediaType))
                supportedMediaTypes.Add(codec.MediaType);
        }

        public IEnumerable<CodecDescription> EnabledCodecs
        {
            get
            {
                // Returns a snapshot copy, so callers that enumerate it are not affected by later
                // enable or disable calls.
                return enabledCodecs.ToList();
            }
        }

        public IEnumerable<MediaType> SupportedMediaTypes
        {
            get
            {
                return supportedMediaTypes;
            }
        }

        /// <summary>
        /// Builds one entry per registered payload and marks it enabled when its description is in
        /// the enabled set. The order follows dictionary enumeration.
        /// </summary>
        public IEnumerable<CodecInfo> GetCodecs()
        {
            var list = new  List<CodecInfo>(CodecPayloads.Count);
            foreach (var kvp in CodecPayloads)
            {
                var payload = kvp.Key;
                var enabled = enabledCodecs.Contains(kvp.Value);
                var name = kvp.Value.Name;
                var sampleRate = kvp.Value.SampleRate;
                var type = kvp.Value.MediaType.AsCodecType();

                list.Add(new CodecInfo(payload, name, sampleRate, enabled, type));
            }

            return list;

        }

        /// <summary>
        /// Unknown payloads are ignored without error. DisableCodec(int) behaves the same way.
        /// </summary>
        public void EnableCodec(int payload)
        {
            if (!CodecPayloads.ContainsKey(payload))
                return;
            EnableCodec(CodecPayloads[payload]);
        }

        public void EnableCodec(CodecDescription description)
        {
            if (!RegisteredCodecFactories.ContainsKey(description))
                return;
            if (enabledCodecs.Contains(description))
                return;

            enabledCodecs.Add(description);
        }

        public void DisableCodec(int payload)
        {
            if (!CodecPayloads.ContainsKey(payload))
                return;
            DisableCodec(CodecPayloads[payload]);
        }

        public void DisableCodec(CodecDescription description)
        {
            if (!RegisteredCodecFactories.ContainsKey(description))
                return;

            if (!enabledCodecs.Contains(description))
                return;

            enabledCodecs.Remove(description);
        }

        /// <summary>
        /// First tries an exact description that is both enabled and registered. Otherwise it takes
        /// the first registered, enabled description whose name contains the requested name. On
        /// such a match, the requested description is registered against that factory and enabled,
        /// so the next call for it takes the exact path. Returns null when nothing enabled matches.
        /// </summary>
        public ICodecFactory GetEnabledCodecFactory(CodecDescription codecDescription)
        {
            ICodecFactory factory = null;

            if (enabledCodecs.Contains(codecDescription))
                if (RegisteredCodecFactories.ContainsKey(codecDescription))
                    factory = RegisteredCodecFactories[codecDescription].Item2;
            
            //Exact match not found try name
            if (factory == null)
            {
                foreach (var description in RegisteredCodecFactories.Keys)
                {
                    if (description.Name.Contains(codecDescription.Name) && enabledCodecs.Contains(description))
                    {
                        factory = RegisteredCodecFactories[description].Item2;
                        // The new entry keeps the requested description's own CodecPayloadType,
                        // not the payload of the matched registration.
                        if (!RegisteredCodecFactories.ContainsKey(codecDescription))
                        {
                            enabledCodecs.Add(codecDescription);
                            RegisteredCodecFactories.Add(codecDescription,
                                new OzTuple<int, ICodecFactory>(codecDescription.CodecPayloadType, factory));
                        }
                        break;
                    }
                }
            }

            return factory;
        }

        /// <summary>
        /// Builds a new list on each call by filtering the enabled set on media type.
        /// </summary>
        public IEnumerable<CodecDescription> GetEnabledCodecs(MediaType mediaType)
        {
            var enabled = new List<CodecDescription>();
            foreach (var desc in enabledCodecs)
            {
                if (desc.MediaType == mediaType)
                    enabled.Add(desc);
            }
            return enabled;
        }

        /// <summary>
        /// Only the description is used for the lookup. Returns null for an unregistered
        /// description.
        /// </summary>
        public string GetFmtpValue(MediaType mediaType, CodecDescription description)
        {
            if (RegisteredCodecFactories.ContainsKey(description))
            {
                return RegisteredCodecFactories[description].Item2.GetFmtpValue();
            }
            return null;
        }

        /// <summary>
        /// Returns a description only when the payload is known and its media type matches;
        /// otherwise returns null.
        /// </summary>
        public CodecDescription GetCodecDescription(int payload, MediaType mediaType)
        {
            if (CodecPayloads.ContainsKey(payload))
            {
                var description = CodecPayloads[payload];
                if (description.MediaType == mediaType)
                    return description;
            }
            return null;
        }

        /// <summary>
        /// Returns the factory whether or not the codec is enabled.
        /// </summary>
        public ICodecFactory GetCodecFactory(CodecDescription codec)
        {
            if(!RegisteredCodecFactories.ContainsKey(codec))
                return null;
            return RegisteredCodecFactories[codec].Item2;
        }

        /// <summary>
        /// Returns a codec from the first registration whose stored payload equals the numeric
        /// value of payloadType, whether or not it is enabled. A given fmtp string is passed to the
        /// factory. Entries added by the name fallback can match too, because they carry their own
        /// payload. Returns null if nothing matches.
        /// </summary>
        public ICodec GetCodec(CodecPayloadType payloadType, string fmtpString = null)
        {
            foreach (var factory in RegisteredCodecFactories.Values)
            {
                if(factory.Item1 != (int)payloadType)
                    continue;

                if (fmtpString != null)
                    return factory.Item2.CreateCodec(fmtpString);
                return factory.Item2.CreateCodec();
            }

            return null;
        }
    }
}
