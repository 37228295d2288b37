/*
 * Converts GSData to pretty-printed JSON text, and maps GSData into plain objects with a new
 * GSDataMapper per item.
 */
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GSDataExtensions
	{
		public static string ToJson(this GSData data) {
			var json = GSJson.To(data);
			var lines = new List<string>();
			foreach (var line in JsonFormatter.prettyPrint(json).SplitLines()) {
				lines.Add(line.Replace("\t", "    "));
			}
			// The empty final entry makes the joined text end with a newline; tabs from the pretty
			// printer become four spaces.
			lines.Add(string.Empty);
			return lines.Join("\n");
		}

		public static List<T> ToObjectList<T>(this List<GSData> list) where T : class, new() {
			var result = new List<T>();
			foreach (var item in list) {
				result.Add(new GSDataMapper().Map<T>(item));
			}
			return result;
		}

		public static T ToObject<T>(this GSData data) where T : class, new() {
			return new GSDataMapper().Map<T>(data);
		}
	}
}
