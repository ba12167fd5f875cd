/*
 * Marks an extender class with the control type it was written for.
 */
using System;

namespace TelsaNex.ComponentModel
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	internal sealed class PrimaryHandlerAttribute : Attribute
	{
		public PrimaryHandlerAttribute(Type controlType)
		{
		}
	}
}
