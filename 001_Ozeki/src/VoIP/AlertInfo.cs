/*
 * Models a header holding a sequence of alert parameters: it prints them as one comma-separated
 * header line, deep-copies them element by element on clone, and compares two headers by their
 * parameter sequences.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Represents "Alert-Info" header
	/// </summary>
	public sealed class AlertInfo : Header, ISIPCloneable<AlertInfo>
	{
		/// <summary>
		/// Gets the alert parameters.
		/// </summary>
		/// <value>The alert parameters.</value>
		public IEnumerable<AlertParam> AlertParam
		{
			get;
			private set;
		}
		
		public AlertInfo(IEnumerable<AlertParam> alertParam)
		{
			AlertParam = alertParam;
		}

		public override HeaderType HeaderType
		{
			get
			{
				return HeaderType.AlertInfo;
			}
		}
		
		public override string SIPStringPart()
		{
			// Unlike headers that check for a null list first, this calls Cast directly, so a null
			// AlertParam makes LINQ throw ArgumentNullException instead of printing an empty
			// value.
			return "Alert-Info: " + Util.InnerSepPrintList(AlertParam.Cast<ISIPMessagePart>(), ", ");
		}

		public override Header Clone()
		{
			return SIPClone();
		}
		
		public AlertInfo SIPClone()
		{
			return new AlertInfo(SIPClonableUtils.SIPCloneEnum(AlertParam));
		}
		
		public override bool Equals(System.Object obj)
	    {
			AlertInfo bs = obj as AlertInfo;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!EnumUtils.StructuralEquality(AlertParam, bs.AlertParam))
			{
				return false;
			}
			
	        return true;
	    }
	}
}
