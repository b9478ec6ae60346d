/*
 * An exception that gathers several inner exceptions under one fixed message, and more can be
 * added after it is built. When it holds exactly one, ToString shows that exception's own text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace U3D
{
	public class AggregateException : Exception
	{
		public AggregateException (params Exception[] es)
			: base ("Target invocation caused an exception, check InnerExceptions")
		{
			m_innerExceptions = new List<Exception> (es);
		}

		public ReadOnlyCollection<Exception> InnerExceptions {
			get {
				// Each read wraps the live list, so later AddException calls also appear through
				// an earlier view.
				return new ReadOnlyCollection<Exception> (m_innerExceptions);
			}
		}

		public void AddException (Exception e)
		{
			m_innerExceptions.Add (e);
		}

		public override string ToString ()
		{
			if (InnerExceptions.Count == 1)
				return InnerExceptions [0].ToString ();
			return string.Format ("[AggregateException: InnerExceptions={0}]",
				InnerExceptions);
		}

		List<Exception> m_innerExceptions;
	}
}
