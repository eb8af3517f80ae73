/*
 * Extends the SIP parser with RFC 3265 support: it recognizes SUBSCRIBE and NOTIFY and parses the
 * Event, Allow-Events and Subscription-State headers into header objects. Each parse method reads
 * from the shared parser's current position. Most return null as soon as a required piece is
 * missing, so a partly malformed header yields no header object.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP {
	public class RFC3265ParserExtension : SIPParserExtension {
		public RFC3265ParserExtension(SIP3261Parser parser)
			: base(parser) {
		}
		
		public override int RFCNumber {
			get { return 3265; }
		}

		public override IEnumerable<int> GetRFCDependencies {
			get { return new int[] { 3261 }; }
		}

		public override Method ParseExtensionMethod() {
			if (SIPParser.PString("SUBSCRIBE"))
				return new Method("SUBSCRIBE");
			if (SIPParser.PString("NOTIFY"))
				return new Method("NOTIFY");
			return null;
		}

		public override AbstractExtensionHeader ParseExtensionHeader(string headerName) {
			string low = headerName.ToLower();
			// Header names match case-insensitively, and the compact forms "o" and "u" are
			// accepted for Event and Allow-Events.
			if (low == "event" || low == "o")
				return PEvent();
			if (low == "allow-events" || low == "u")
				return PAllowEvents();
			if (low == "subscription-state")
				return PSubscriptionState();
			return null;
		}

		private SubscriptionStateHeader PSubscriptionState() {
			string state = SIPParser.PToken();
			if (state == null)
				return null;
			List<SubExParam> expParams = new List<SubExParam>();
			// Every semicolon must be followed by a known parameter: "active;foo=1" fails the
			// whole header because PSubExpParams returns null for foo.
			while (SIPParser.PSemi()) {
				var param = PSubExpParams();
				if (param == null)
					return null;
				expParams.Add(param);
			}
			return new SubscriptionStateHeader(state, expParams);
		}

		private SubExParam PSubExpParams() {
			if (SIPParser.PString("reason")) {
				if (!SIPParser.PEqual())
					return null;
				string token = SIPParser.PToken();
				return SubExParam.Create(SubExpParamType.Reason, token);
			} else if (SIPParser.PString("expires")) {
				if (!SIPParser.PEqual())
					return null;
				string token = SIPParser.PToken();
				return SubExParam.Create(SubExpParamType.Expires, token);
			} else if (SIPParser.PString("retry-after")) {
				if (!SIPParser.PEqual())
					return null;
				string token = SIPParser.PToken();
				return SubExParam.Create(SubExpParamType.RetryAfter, token);
			}
			return null;
		}

		private AllowEvents PAllowEvents() {			
			EventType tmpl = PEventType();
			if (tmpl == null)
				return null;
			List<EventType> list = new List<EventType>();
			while (SIPParser.PComma()) {
				EventType nexttmpl = PEventType();
				if (nexttmpl == null)
					return null;
				list.Add(nexttmpl);
			}
			return new AllowEvents(tmpl, list);
		}

		private EventHeader PEvent() {
			EventType tmpl = PEventType();
			List<GenericParam> list = new List<GenericParam>();
			while (SIPParser.PSemi()) {
				GenericParam gp = PEventParam();
				if (gp == null)
					return null;
				list.Add(gp);
			}
			return new EventHeader(tmpl, list);
		}

		private EventType PEventType() {
			// Package and templates are split at dots, so "presence.winfo" gives package
			// "presence" with one template "winfo". A dot not followed by a token fails the whole
			// type.
			string pack = PTokenNoDot();
			if (pack == null)
				return null;
			List<string> list = new List<string>();
			while (SIPParser.IsChar('.')) {
				SIPParser.PChar('.');
				string tmpl = PTokenNoDot();
				if (tmpl == null)
					return null;
				list.Add(tmpl);
			}
			return new EventType(pack, list);
		}

		private GenericParam PEventParam() {
			// An "id" parameter becomes an EventIDParam, which EventIDEx later reads by its name
			// as the event ID; any other parameter is parsed generically.
			if (SIPParser.PString("id")) {
				if (!SIPParser.PEqual())
					return null;
				string ep = SIPParser.PToken();
				if (ep == null)
					return null;
				return new EventIDParam(ep);
			} else {
				return SIPParser.PGenericParam();
			}
		}

		private string PTokenNoDot() {
			return SIPParser.PRegex(TokenDotRegex);
		}

		/// <summary>
		/// The token character set without the dot, which PEventType treats as the separator
		/// between package and templates.
		/// </summary>
		private static readonly Regex TokenDotRegex = new Regex("^[A-Za-z0-9\\-!%\\*_\\+`\\'~\\@\\\"\\<\\>\\:]+", RegexOptions.Compiled);
	}
}
