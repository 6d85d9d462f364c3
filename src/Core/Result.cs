/*
 * A Result holds an array of failure tuples and is a success only when that array is empty. The +
 * operator concatenates both arrays, in order, into a new Result and leaves both operands
 * unchanged. Success builds a new empty Result at each read.
 */
namespace Welririx.Core
{
    using System;
    using System.Linq;

    /// <summary>How serious a failure is.</summary>
    public enum ResultSeverity
    {
        Unexpected,
    }

    /// <summary>The outcome of an operation: success, or every failure of the steps added to it with +.</summary>
    public class Result
    {
        private readonly (long Code, ResultSeverity Severity, string Message)[] failures;

        private Result(params (long, ResultSeverity, string)[] failures)
        {
            this.failures = failures;
        }

        public Result(long code, ResultSeverity severity, string message)
            : this((code, severity, message))
        {
        }

        /// <summary>
        /// Keeps only the exception's type name and message, as in "NullReferenceException: ...".
        /// The stack trace is dropped, and a null exception throws.
        /// </summary>
        public Result(long code, ResultSeverity severity, Exception exception)
            : this((code, severity, exception.GetType().Name + ": " + exception.Message))
        {
        }

        public static Result Success => new Result();

        public bool IsSuccess => failures.Length == 0;

        public bool HasFailed => !IsSuccess;

        public static Result operator +(Result left, Result right)
        {
            return new Result(left.failures.Concat(right.failures).ToArray());
        }

        public override string ToString()
        {
            return IsSuccess ? "Success" : string.Join("; ", failures.Select(f => $"{f.Severity} {f.Code}: {f.Message}"));
        }
    }
}
