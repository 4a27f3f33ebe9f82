using System;
using System.Collections.Generic;
using System.IO;

namespace com.bramero.util
{
	/// <summary>
	/// Orders files by the attribute and in the order that SortOptions name.
	/// </summary>
	public class SortFileUtil : IComparer<FileInfo>
	{
		private FieldOption fieldOption;
		private OrderOption orderOption;

		public SortFileUtil(FieldOption fieldOption, OrderOption orderOption)
		{
			this.fieldOption = fieldOption;
			this.orderOption = orderOption;
		}

		/// <summary>
		/// Any field option not listed sorts by name. Names and extensions compare ordinally and
		/// ignore case.
		/// </summary>
		public int Compare(FileInfo x, FileInfo y)
		{
			int result;
			switch (fieldOption)
			{
				case FieldOption.Extension:
					result = string.Compare(x.Extension, y.Extension, StringComparison.OrdinalIgnoreCase);
					break;
				case FieldOption.CreationTime:
					result = x.CreationTime.CompareTo(y.CreationTime);
					break;
				case FieldOption.LastModifiedTime:
					result = x.LastWriteTime.CompareTo(y.LastWriteTime);
					break;
				default:
					result = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
					break;
			}
			// Descending is done by negating the result. Any other order value keeps ascending.
			return orderOption == OrderOption.Descending ? -result : result;
		}
	}
}
