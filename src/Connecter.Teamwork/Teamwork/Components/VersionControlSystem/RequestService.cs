/*
 * Runs storage requests with at most one automatic credential refresh per call. A request that
 * fails with HTTP 401, an AuthenticationException or an S3 ExpiredToken error is retried once,
 * after the refresh callback has supplied new credentials. Callers that hit expiry at the same
 * time share one in-flight refresh task, whose field is guarded by an async lock. A successful
 * refresh can replace AccessTokenData, which GetBearerTokenAuthHeaderValue formats. Other HTTP
 * status errors go to an optional handler that either supplies a result or lets the exception
 * propagate.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Amazon.S3;
using Connecter.Authentication;
using Connecter.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RequestService : IRequestService
    {
        private readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;
        private readonly Action<DataStorageCredentials> mOnCredentialsUpdatedAction;
        private readonly Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> mRefreshCredentialsAction;
        private readonly AsyncLock mRefreshTokenLock = new AsyncLock();
        /// <summary>
        /// Holds the refresh that is in progress, so concurrent callers await it instead of
        /// starting another one. It is null when no refresh is running.
        /// </summary>
        private Task mCurrentRefreshTask;

        public AccessTokenData AccessTokenData { get; private set; }

        /// <summary>
        /// Starts without a token. AccessTokenData is only set later, by a successful access-token
        /// refresh.
        /// </summary>
        public RequestService(IHostedTeamworkWorkspace hostedTeamworkWorkspace, Action<DataStorageCredentials> onCredentialsUpdatedAction = null, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction = null)
            : this(hostedTeamworkWorkspace, (AccessTokenData)null, refreshCredentialsAction)
        {
            mOnCredentialsUpdatedAction = onCredentialsUpdatedAction;
        }

        public RequestService(IHostedTeamworkWorkspace hostedTeamworkWorkspace, AccessTokenData accessToken, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction = null)
        {
            mHostedTeamworkWorkspace = hostedTeamworkWorkspace;
            AccessTokenData = accessToken;
            mRefreshCredentialsAction = refreshCredentialsAction;
        }

        public virtual string GetBearerTokenAuthHeaderValue()
        {
            if (AccessTokenData != null)
            {
                return string.Format("Bearer {0}", AccessTokenData.Token);
            }
            // With no token yet, callers get an empty header value rather than a null.
            return string.Empty;
        }

        public Task MakeRequestAsync(Func<Task> asyncAction, Func<HttpStatusCode, HandleErrorResult> onError = null)
        {
            // Adapts the void action to the generic retry loop. A handled error counts as success,
            // with a dummy true result.
            return MakeRequestAsync(async () =>
            {
                await asyncAction().ConfigureAwait(false);
                return true;
            }, statusCode =>
            {
                if (onError != null)
                {
                    var result = onError(statusCode);
                    if (result.ShouldThrow)
                    {
                        return HandleErrorResult<bool>.Throw();
                    }
                    return HandleErrorResult.WithResult(true);
                }
                // With no handler, every non-401 status error is rethrown.
                return HandleErrorResult<bool>.Throw();
            });
        }

        public async Task<TResult> MakeRequestAsync<TResult>(Func<Task<TResult>> asyncAction, Func<HttpStatusCode, HandleErrorResult<TResult>> onError = null)
        {
            TResult result = default(TResult);
            var refreshCredentials = false;

            // Two attempts allow one refresh followed by one retry. Because the retry checks
            // attempt != 1, every path through the second attempt either breaks or throws.
            for (var attempt = 0; attempt < 2; ++attempt)
            {
                try
                {
                    if (refreshCredentials)
                    {
                        // This runs only at the start of the second attempt, after the first
                        // attempt failed on credentials.
                        await RefreshCredentialsAsync().ConfigureAwait(false);
                    }

                    result = await asyncAction().ConfigureAwait(false);
                    break;
                }
                catch (WebException exception)
                {
                    var statusCode = exception.TryGetStatusCode();
                    if (statusCode != null)
                    {
                        if (statusCode.IsUnauthorized())
                        {
                            // Trace: on attempt 0, a 401 sets the flag and continues. Attempt 1
                            // refreshes and repeats the action, and a second 401 is rethrown.
                            if (CanRefreshCredentials() && attempt != 1)
                            {
                                refreshCredentials = true;
                                continue;
                            }

                            throw;
                        }

                        // Non-401 statuses go to the handler, which either supplies the result or
                        // asks for the original exception to be rethrown.
                        if (onError != null)
                        {
                            var handleResult = onError(statusCode.Value);
                            if (handleResult.ShouldThrow)
                            {
                                throw;
                            }

                            result = handleResult.Result;
                            break;
                        }
                        
                        throw;
                    }

                    // A WebException with no status code, such as one without a response, is
                    // rethrown without a retry.
                    throw;
                }
                catch (AuthenticationException)
                {
                    if (CanRefreshCredentials() && attempt != 1)
                    {
                        refreshCredentials = true;
                        continue;
                    }

                    throw;
                }
                catch (AmazonS3Exception exception) when (exception.ErrorCode == "ExpiredToken")
                {
                    if (CanRefreshCredentials() && attempt != 1)
                    {
                        refreshCredentials = true;
                        continue;
                    }

                    throw;
                }
                catch (Exception)
                {
                    throw;
                }

            }

            // Holds either the action's value or the value supplied by the error handler.
            return result;
        }

        private async Task RefreshCredentialsAsync()
        {
            Task refreshTask;
            var wasTaskNull = false;
            using (await mRefreshTokenLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The first caller creates the shared task, and later callers reuse it until it is
                // cleared.
                if (mCurrentRefreshTask == null)
                {
                    wasTaskNull = true;
                    // RefreshCredentialsNonLockingAsync acquires no lock, so starting it here
                    // while holding mRefreshTokenLock does not wait on itself.
                    mCurrentRefreshTask = RefreshCredentialsNonLockingAsync();
                }
                refreshTask = mCurrentRefreshTask;
            }

            try
            {
                // The await happens outside the lock, so other callers can join the same task
                // meanwhile. If the refresh fails, each awaiting caller gets its exception.
                await refreshTask.ConfigureAwait(false);
            }
            finally
            {
                // Only the caller that started the refresh clears the field, even when it fails. A
                // later credential failure then starts a new refresh.
                if (wasTaskNull)
                {
                    using (await mRefreshTokenLock.AcquireLockAsync().ConfigureAwait(false))
                    {
                        mCurrentRefreshTask = null;
                    }
                }
            }
        }

        private async Task RefreshCredentialsNonLockingAsync()
        {

            var result = await mRefreshCredentialsAction(mHostedTeamworkWorkspace).ConfigureAwait(false);

            if (result.IsSuccessful)
            {
                var wc = result.Credentials;
                if (wc.Type == DataStorageCredentialsType.AccessToken)
                {
                    // Only access-token credentials replace AccessTokenData. Other credential
                    // types still reach the callback below.
                    AccessTokenData = new AccessTokenData(wc.AccessToken, null);
                }

                if (mOnCredentialsUpdatedAction != null)
                {
                    mOnCredentialsUpdatedAction(wc);
                }
            }
            else
            {
                // A failed refresh ends the request with this exception instead of retrying with
                // the old credentials.
                throw new RefreshTokenFailedException(result.ErrorMessage);
            }
        }

        private bool CanRefreshCredentials()
        {
            // Without a refresh callback, credential failures are rethrown on the first attempt.
            return mRefreshCredentialsAction != null;
        }
    }
}
