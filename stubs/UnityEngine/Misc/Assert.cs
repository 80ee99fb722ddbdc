// Stand-in for UnityEngine.Assertions.Assert and AssertionException: a failed check throws.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage)
			: base(userMessage != null ? message + "\n" + userMessage : message)
		{
		}
	}

	public static class Assert
	{
		/// <summary>
		/// Every check here always runs and throws, unlike Unity, whose Assert methods are
		/// conditional on UNITY_ASSERTIONS, so builds without that symbol drop the calls.
		/// </summary>
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
				throw new AssertionException("Value was False", message);
		}

		public static void IsFalse(bool condition, string message = null)
		{
			if (condition)
				throw new AssertionException("Value was True", message);
		}

		public static void IsNull(object value, string message = null)
		{
			if (!IsNullValue(value))
				throw new AssertionException("Value was not Null", message);
		}

		public static void IsNotNull(object value, string message = null)
		{
			if (IsNullValue(value))
				throw new AssertionException("Value was Null", message);
		}

		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
				throw new AssertionException("Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}

		public static void AreNotEqual<T>(T expected, T actual, string message = null)
		{
			if (EqualityComparer<T>.Default.Equals(expected, actual))
				throw new AssertionException("Values are equal.\nExpected: " + expected + " != " + actual, message);
		}

		// A destroyed engine object counts as null, as in Unity.
		private static bool IsNullValue(object value)
		{
			Object obj = value as Object;
			return value == null || (obj != null ? obj == null : false);
		}
	}
}
