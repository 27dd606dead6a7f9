// Stand-in for the Welririx framework, which is not available: results, users and type attributes.
using System;
using System.Linq;
using System.Reflection;

namespace Welririx.Core
{
	public enum ResultSeverity { Error, Fatal, Severe }

	/// <summary>
	/// The outcome of a call: Success, or a failure with its code, severity and description.
	/// </summary>
	public class Result
	{
		public static Result Success { get { return new Result(); } }

		private Result() { IsSuccess = true; Description = ""; }

		public Result(int code, ResultSeverity severity, string description) : this(null, code, severity, description) { }

		public Result(string source, int code, ResultSeverity severity, string description)
		{
			Source = source;
			Code = code;
			Severity = severity;
			Description = description ?? "";
		}

		public Result(int code, ResultSeverity severity, Exception exception) : this(code, severity, exception.Message) { }

		public bool IsSuccess { get; private set; }
		public bool HasFailed { get { return !IsSuccess; } }
		public int Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Source { get; private set; }
		public string Description { get; private set; }

		/// <summary>
		/// Combines two results, keeping the first failure.
		/// </summary>
		public static Result operator +(Result a, Result b)
		{
			return a.HasFailed ? a : b;
		}

		public override string ToString()
		{
			return IsSuccess ? "Success" : string.Format("{0} {1}: {2}{3}", Severity, Code, Description, Source == null ? "" : " (" + Source + ")");
		}
	}

	/// <summary>
	/// The signed-in user; the stand-in has none.
	/// </summary>
	public interface IUser { }

	public static class MethodSet
	{
		public static T GetTypeAttribute<T>(ICustomAttributeProvider provider, bool inherit) where T : Attribute
		{
			return provider.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
		}
	}
}
