using System;

namespace NORVELOR.BusinessLogic.Helpers
{
    /// <summary>
    /// Result is designed as helper class to represent
    /// the result of a well known operation, which may
    /// succeed or fail with an error of usually known
    /// types (TResult and TError).
    /// 
    /// It is a simplistic replacement for exception
    /// catching, providing easy ways to convert the
    /// type results into other types' results.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <typeparam name="TError">The type of the error.</typeparam>
    public class Result<TResult, TError>
    {
        /// <summary>
        /// Set once by the constructor; Value and Error are also only set there.
        /// </summary>
        private bool _isSuccess;

        public TResult Value { get; private set; }

        public TError Error { get; private set; }

        public bool IsSuccess => this._isSuccess;

        public bool IsError => !this._isSuccess;

        /// <summary>
        /// Protected so results come from Success or Failure, keeping success and error consistent.
        /// </summary>
        protected Result(bool isSuccess, TResult value, TError error)
        {
            this._isSuccess = isSuccess;
            this.Value = value;
            this.Error = error;
        }

        /// <summary>
        /// Returns an instance of Result representing a failure
        /// operation with the error.
        /// </summary>
        /// <returns>The failure.</returns>
        /// <param name="error">The type of the error.</param>
        public static Result<TResult, TError> Failure(TError error)
        {
            // Value is default(TResult), null for reference types.
            return new Result<TResult, TError>(false, default(TResult), error);
        }

        /// <summary>
        /// Returns an instance of Result representing a successful
        /// operation with the result.
        /// </summary>
        /// <returns>The success.</returns>
        /// <param name="value">Value.</param>
        public static Result<TResult, TError> Success(TResult value)
        {
            // Error is default(TError), null for reference types.
            return new Result<TResult, TError>(true, value, default(TError));
        }

        /// <summary>
        /// Maps a resulting instance of Result with its own result and error
        /// into a new type of result, allowing for a map function for both
        /// error and successful result cases.
        /// </summary>
        /// <returns>The map.</returns>
        /// <param name="ifSuccess">The function to be applied to the result, in case it is a success.</param>
        /// <param name="ifFailure">The function to be applied to the error, in case it is may occur.</param>
        /// <typeparam name="TNewResult">The type of the returning result of the function <paramref name="ifSuccess"/></typeparam>
        /// <typeparam name="TNewError">The type of the returning result of the function <paramref name="ifFailure"/></typeparam>
        public Result<TNewResult, TNewError> Map<TNewResult, TNewError>(Func<TResult, TNewResult> ifSuccess, Func<TError, TNewError> ifFailure)
        {
            // Calls exactly one of the two functions, chosen by success, and keeps the success
            // flag.
            return new Result<TNewResult, TNewError>(
                this._isSuccess,
                this._isSuccess ? ifSuccess(this.Value) : default(TNewResult),
                this._isSuccess ? default(TNewError) : ifFailure(this.Error)
            );
        }

        /// <summary>
        /// Maps a resulting instance of Result with its own result
        /// into a new type of result.
        /// </summary>
        /// <returns>A new instance of Result if a function mased on the value.</returns>
        /// <param name="ifSuccess">The function to be applied to the value, which needs to be a non error instance.</param>
        /// <typeparam name="TNewResult">The type of the returning result of the function <paramref name="ifSuccess"/></typeparam>
        public Result<TNewResult, TError> MapValue<TNewResult>(Func<TResult, TNewResult> ifSuccess)
        {
            // Always produces a success and calls ifSuccess even on a failure, where Value is
            // default and the error is dropped; callers must check IsSuccess first.
            return Result<TNewResult, TError>.Success(ifSuccess(this.Value));
        }

        /// <summary>
        /// Maps a resulting instance of Result with its own error
        /// into a new type of result.
        /// </summary>
        /// <returns>A new instance of Result if a function mased on the error.</returns>
        /// <param name="ifFailure">The function to be applied to the error, which needs to be a non-success instance.</param>
        /// <typeparam name="TNewError">The type of the returning error of the function <paramref name="ifFailure"/></typeparam>
        public Result<TResult, TNewError> MapError<TNewError>(Func<TError, TNewError> ifFailure)
        {
            // Always produces a failure, even from a success, where Error is default; callers must
            // check IsError first.
            return Result<TResult, TNewError>.Failure(ifFailure(this.Error));
        }
    }

    public class ResultNoError<TResult>
    {
        private bool _isSuccess;

        public TResult Value { get; private set; }

        public bool IsSuccess => this._isSuccess;

        public bool IsError => !this._isSuccess;

        /// <summary>
        /// Protected so instances come only from Success or Failure.
        /// </summary>
        protected ResultNoError(bool isSuccess, TResult value)
        {
            this._isSuccess = isSuccess;
            this.Value = value;
        }

        /// <summary>
        /// Returns an instance of Result representing a failure
        /// operation with the error.
        /// </summary>
        /// <returns>The failure.</returns>
        public static ResultNoError<TResult> Failure()
        {
            return new ResultNoError<TResult>(false, default(TResult));
        }

        /// <summary>
        /// Returns an instance of Result representing a successful
        /// operation with the result.
        /// </summary>
        /// <returns>The success.</returns>
        /// <param name="value">Value.</param>
        public static ResultNoError<TResult> Success(TResult value)
        {
            return new ResultNoError<TResult>(true, value);
        }

        /// <summary>
        /// Maps a resulting instance of Result with its own result
        /// into a new type of result.
        /// </summary>
        /// <returns>A new instance of Result if a function mased on the value.</returns>
        /// <param name="ifSuccess">The function to be applied to the value, which needs to be a non error instance.</param>
        /// <typeparam name="TNewResult">The type of the returning result of the function <paramref name="ifSuccess"/></typeparam>
        public ResultNoError<TNewResult> MapValue<TNewResult>(Func<TResult, TNewResult> ifSuccess)
        {
            // Always a success, calling ifSuccess on default Value if this was a failure; check
            // IsSuccess first.
            return ResultNoError<TNewResult>.Success(ifSuccess(this.Value));
        }
    }

    public class ResultNoValue<TError>
    {
        private bool _isSuccess;

        public TError Error { get; private set; }

        public bool IsSuccess => this._isSuccess;

        public bool IsError => !this._isSuccess;

        protected ResultNoValue(bool isSuccess, TError error)
        {
            this._isSuccess = isSuccess;
            this.Error = error;
        }

        /// <summary>
        /// Returns an instance of Result representing a failure
        /// operation with the error.
        /// </summary>
        /// <returns>The failure.</returns>
        /// <param name="error">The type of the error.</param>
        public static ResultNoValue<TError> Failure(TError error)
        {
            return new ResultNoValue<TError>(false, error);
        }

        /// <summary>
        /// Returns an instance of Result representing a successful
        /// operation with the result.
        /// </summary>
        /// <returns>The success.</returns>
        public static ResultNoValue<TError> Success()
        {
            return new ResultNoValue<TError>(true, default(TError));
        }

        /// <summary>
        /// Maps a resulting instance of Result with its own error
        /// into a new type of result.
        /// </summary>
        /// <returns>A new instance of Result if a function mased on the error.</returns>
        /// <param name="ifFailure">The function to be applied to the error, which needs to be a non-success instance.</param>
        /// <typeparam name="TNewError">The type of the returning error of the function <paramref name="ifFailure"/></typeparam>
        public ResultNoValue<TNewError> MapError<TNewError>(Func<TError, TNewError> ifFailure)
        {
            // Always a failure even from a success, so check IsError first.
            return ResultNoValue<TNewError>.Failure(ifFailure(this.Error));
        }
    }
}
