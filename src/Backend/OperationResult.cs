using System;

namespace BrareTro.Backend
{
    /// <summary>
    /// A single result envelope for every fallible Inventor operation, so callers never
    /// have to deal with Inventor.Exception directly and never risk an exception escaping
    /// a ribbon command (which Inventor reports as a hard crash).
    /// </summary>
    public class OperationResult
    {
        protected OperationResult(bool ok, string message)
        {
            Ok = ok;
            Message = message ?? String.Empty;
        }

        public bool Ok { get; private set; }
        public string Message { get; private set; }
        public bool Failed { get { return !Ok; } }

        public static OperationResult Success(string message = "") { return new OperationResult(true, message); }
        public static OperationResult Fail(string message) { return new OperationResult(false, message); }

        public static OperationResult FromError(Exception error)
        {
            return new OperationResult(false, error == null ? "Unknown error" : error.Message);
        }

        public override string ToString()
        {
            if (!Ok) return "FAILED: " + Message;
            return "OK" + (Message.Length > 0 ? ": " + Message : "");
        }
    }

    /// <summary>Typed envelope carrying a value on success.</summary>
    public sealed class OperationResult<T> : OperationResult
    {
        private OperationResult(bool ok, T value, string message) : base(ok, message)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public static OperationResult<T> Success(T value, string message = "")
        {
            return new OperationResult<T>(true, value, message);
        }

        public static OperationResult<T> Fail(string message)
        {
            return new OperationResult<T>(false, default(T), message);
        }

        public static OperationResult<T> FromError(Exception error)
        {
            return new OperationResult<T>(false, default(T), error == null ? "Unknown error" : error.Message);
        }

        public T ValueOr(T fallback) { return Ok ? Value : fallback; }
    }
}
