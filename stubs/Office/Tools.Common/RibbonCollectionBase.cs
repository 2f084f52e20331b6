// Stand-in for the Visual Studio Tools for Office runtime's ribbon collection (Microsoft.Office.Tools.Ribbon.
// RibbonCollectionBase): the designer ribbons of one add-in, with one collection per Office window.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
	public abstract class RibbonCollectionBase
	{
		private readonly Dictionary<object, RibbonCollectionBase> contextCollections = new Dictionary<object, RibbonCollectionBase>();

		/// <summary>The collection of the ribbons shown in one window (inspector or explorer), made on first use.</summary>
		protected T GetRibbonContextCollection<T>(object ribbonContext) where T : RibbonCollectionBase
		{
			RibbonCollectionBase collection;
			if (!contextCollections.TryGetValue(ribbonContext, out collection))
			{
				collection = (T)Activator.CreateInstance(typeof(T), true);
				contextCollections.Add(ribbonContext, collection);
			}
			return (T)collection;
		}
	}
}
