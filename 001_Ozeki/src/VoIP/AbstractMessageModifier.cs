/*
 * Rewrites single lines of a CRLF-separated text message through registered header modifiers, with
 * separate lists for incoming and outgoing traffic. Subclasses supply only the separator that must
 * follow a line's name, and their public entry points call ChangeHeaderValue with the direction
 * flag. Modifiers run in the order they were added, and each one works on the line array as
 * already changed by the ones before it.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public abstract class AbstractMessageModifier
    {
        private readonly List<IHeaderModifier> _outgoingModifiers;

        private readonly List<IHeaderModifier> _incomingModifiers;

        protected abstract string Separator { get; }

        protected AbstractMessageModifier()
        {
            _outgoingModifiers = new List<IHeaderModifier>();
            _incomingModifiers = new List<IHeaderModifier>();
        }

        public void AddOutgoingModifier(IHeaderModifier modifier)
        {
            _outgoingModifiers.Add(modifier);
        }

        public void AddIncomingModifier(IHeaderModifier modifier)
        {
            _incomingModifiers.Add(modifier);
        }

        /// <summary>
        /// Returns messageInfo.Message itself when the chosen list is empty or no modifier found a
        /// line; otherwise it returns the lines joined again with CRLF.
        /// </summary>
        protected string ChangeHeaderValue(bool isIncoming, MessageModifierInfo messageInfo)
        {
            var modifierList = isIncoming ? _incomingModifiers : _outgoingModifiers;
            if(modifierList.Count == 0) return messageInfo.Message;

            var headers = messageInfo.Message.Split(new[] {"\r\n"}, StringSplitOptions.None);
            if (headers.Length == 0) return messageInfo.Message;

            var changesDone = false;
            foreach (var modifier in modifierList)
            {
                string originalHeader = null;
                var index = -1;

                // Matching ignores case, and the separator must follow the name directly: with ':'
                // and the name User-Agent, the line 'user-agent: x' matches but 'User-Agent : x'
                // does not.
                var formattedName = modifier.Name != null ? modifier.Name.ToLower() + Separator : null;
                var formattedCompactName = modifier.CompactName != null ? modifier.CompactName.ToLower() + Separator : null;

                for(int i = 0 ; i < headers.Length; i++)
                {
                    var curHeaderLower = headers[i].ToLower();

                    if ((formattedName != null && curHeaderLower.StartsWith(formattedName))
                        || (formattedCompactName != null && curHeaderLower.StartsWith(formattedCompactName)))
                    {
                        originalHeader = headers[i];
                        index = i;
                        // A modifier gets only the first matching line, so later lines with the
                        // same name stay as they were.
                        break;
                    }
                }

                if (originalHeader != null)
                {
                    headers[index] = modifier.Modify(originalHeader);
                    changesDone = true;
                }
            }

            if(!changesDone) return messageInfo.Message;

            return string.Join("\r\n", headers);
        }
    }
}
