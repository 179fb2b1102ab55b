/*
 * Declares serializable exception types for the spider and the template engine that add nothing to
 * the ZendarelException base.
 */
using System;

namespace Zendarel.Exceptions
{
	[Serializable]
	public class ZendarelSpiderException : ZendarelException
	{
		public ZendarelSpiderException() : base()
		{
		}
	}

	/// <summary>
	/// Template engine exception.
	/// </summary>
	[Serializable]
	public class ZendarelTemplateException : ZendarelException
	{
		public ZendarelTemplateException() : base()
		{

		}
	}
}
