/*
 * Holds one shared, lazily created instance with a list of CodeMapItem entries and a timestamp,
 * reached only through Instance since the constructor is private.
 */
using System;
using System.Collections.Generic;

namespace SyvoRix.VELSAZA.CodeMap.Workbench
{
	internal class WorkbenchItems
	{
		#region Singleton implementation
		private WorkbenchItems()
		{
		}

		private static WorkbenchItems _instance;
		/// <summary>
		/// Gets the Workbench instance.
		/// </summary>
		/// <value>The instance.</value>
		public static WorkbenchItems Instance
		{
			get
			{
				return _instance ?? (_instance = new WorkbenchItems());
			}
		}
		#endregion

		/// <summary>
		/// Nothing here sets this, so it stays DateTime.MinValue until a caller assigns it.
		/// </summary>
		public DateTime LastUpdated;
		public List<CodeMapItem> Items = new List<CodeMapItem>();
	}
}
