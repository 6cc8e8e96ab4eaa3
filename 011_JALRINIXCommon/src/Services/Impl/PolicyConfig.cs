using Microsoft.Extensions.Logging;
using Polly;
using Polly.Caching;
using Polly.CircuitBreaker;
using Polly.Retry;
using Polly.Wrap;

namespace JALRINIX.Common.Services.Impl;

/// <summary>
///     Generic policy configuration holding retry, circuit breaker and cache policies and
///     their combinations.
/// </summary>
/// <typeparam name="T">Type of the return value from the policy.</typeparam>
public class PolicyConfig<T>
{
    /// <summary>
    /// Holds the policies passed in. The combined wraps are built once in the constructor, so
    /// assigning Retry later does not change them.
    /// </summary>
    public ILogger Logger { get; }

    public RetryPolicy<T> Retry { get; set; }

    public CircuitBreakerPolicy<T> Breaker { get; }

    public PolicyWrap<T> BreakerWithRetry { get; }

    public CachePolicy<T> Cache { get; }

    public PolicyWrap<T> CacheWithBreakerWithRetry { get; }

    public PolicyConfig(ILogger logger, RetryPolicy<T> retry, CircuitBreakerPolicy<T> breaker, CachePolicy<T> cache)
    {
        Logger = logger;
        Retry = retry;
        Breaker = breaker;
        Cache = cache;

        // With Policy.Wrap the first policy is outermost. The breaker therefore sees one outcome
        // per call, after all retries are done. The wrap stays null if either part is missing.
        if (breaker != null && retry != null)
            BreakerWithRetry = Policy.Wrap(breaker, retry);

        // Cache is outermost, so a cache hit skips both breaker and retry. The wrap is null unless
        // all three are given.
        if (cache != null && breaker != null && retry != null)
            CacheWithBreakerWithRetry = Policy.Wrap(cache, breaker, retry);
    }
}
