/*
 * Converts between ArrayList and string arrays and sorts strings with the non-generic collections.
 * Each method builds and returns a new collection instead of changing its argument.
 */
using System.Collections;

namespace soltalor.Framework.Helpers {
	public class CollectionHelpers {
		public static string[] ArrayListToStringArray(ArrayList collection) {
			string[] result = new string[collection.Count];
			for (int i = 0; i < collection.Count; i++) {
				// Elements that are not strings become null through the as cast instead of
				// throwing.
				result[i] = collection[i] as string;
			}
			return result;
		}

		public static ArrayList StringArrayToArrayList(string[] collection) {
			ArrayList result = new ArrayList();
			result.AddRange(collection);
			return result;
		}

		public static string[] SortStrings(string[] items) {
			SortedList sortedItems = new SortedList();
			foreach (string item in items) {
				if (!sortedItems.ContainsKey(item)) {
					sortedItems.Add(item, item);
				}
			}
			string[] result = new string[items.Length];
			for (int i = 0; i < sortedItems.Count; i++) {
				result[i] = sortedItems.GetByIndex(i) as string;
			}
			return result;
		}
	}
}
