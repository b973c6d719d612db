/*
 * Runs a live ETW collection on a background task and leaves session creation, data handling and
 * cleanup to derived classes. Start launches StartCollectingInternal and blocks until that task
 * signals that the session exists and every configured provider is enabled, or until the task
 * faults. The task retries session setup up to NumOfRetries times and calls ProcessData, whose
 * result decides whether a fresh session is started. Stop and Dispose run OnDisposing, then stop
 * the event source and the session; the session, source and parser fields are shared with derived
 * classes.
 */
namespace Etw.Core.DataCollector.EtwApiImp.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using Api.DataCollector.Generic.Configuration;
    using Microsoft.Diagnostics.Tracing;
    using Microsoft.Diagnostics.Tracing.Parsers;
    using Microsoft.Diagnostics.Tracing.Session;
    internal abstract class DataCollectorBase : IDisposable
    {
        /// <summary>
        /// Set by the collector task once providers are enabled; Start waits on it and Stop resets
        /// it.
        /// </summary>
        private readonly ManualResetEventSlim m_StartManualResetEventSlim;
        /// <summary>
        /// True only after Start has seen the start signal; public Dispose does nothing while it is
        /// false.
        /// </summary>
        private bool m_IsStarted;
        protected readonly GenericDataConfiguration GenericDataConfiguration;
        protected TraceEventSession TraceEventSession;
        protected ETWTraceEventSource EtwTraceEventSource;
        /// <summary>
        /// Created lazily for the first manifest-based provider and cleared whenever ProcessData
        /// asks for a new session.
        /// </summary>
        protected DynamicTraceEventParser DynamicTraceEventParser;
        private static readonly int NumOfRetries = 10;

        protected abstract void CreateTraceEventSession();
        protected abstract bool ProcessData();
        protected abstract void OnDisposing();

        /// <summary>
        /// Validation errors are returned rather than thrown, so the constructor can call Dispose
        /// before throwing; a null configuration, a null provider list or an empty provider list is
        /// rejected.
        /// </summary>
        protected DataCollectorBase(GenericDataConfiguration genericDataConfiguration)
        {
            var validationException = ValidateDataAndThrowIfError(genericDataConfiguration);
            if (validationException != null)
            {
                Dispose();
                throw validationException;
            }
            GenericDataConfiguration = genericDataConfiguration;
            m_StartManualResetEventSlim = new ManualResetEventSlim();
            m_IsStarted = false;
        }

        ~DataCollectorBase()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns at once if already started. Otherwise it polls the start signal every 500 ms; if
        /// the task faults first, the signal is set and the task's AggregateException is rethrown
        /// here, so after ten failed setup attempts it holds ten exceptions.
        /// </summary>
        protected void Start()
        {
            Task taskRunner;
            lock (this)
            {
                if (m_IsStarted)
                {
                    return;
                }
                taskRunner = Task.Run(StartCollectingInternal);
            }
            while (!m_StartManualResetEventSlim.Wait(500))
            {
                if (taskRunner.Exception != null)
                {
                    m_StartManualResetEventSlim.Set();
                    throw taskRunner.Exception;
                }
            }
            m_IsStarted = true;
        }

        [SecurityCritical] [HandleProcessCorruptedStateExceptions]
        private void StartCollectingInternal()
        {
            // The post-decrement test runs the body exactly NumOfRetries times, with the counter
            // going 10, 9 and so on down to 1.
            var retriesCount = NumOfRetries;
            var exceptions = new List<Exception>();
            while (retriesCount-- > 0)
            {
                try
                {
                    CreateTraceEventSession();
                    // Duplicates are removed with the configuration type's own equality; each
                    // provider is enabled at verbose level with its keywords and its list of
                    // ignored event ids.
                    foreach (var providerConfiguration in GenericDataConfiguration.ProvidersConfiguration.Distinct())
                    {
                        TraceEventSession.EnableProvider(providerConfiguration.ProviderId, TraceEventLevel.Verbose,
                            providerConfiguration.ProviderKeyWords, new TraceEventProviderOptions()
                            {
                                EventIDsToDisable = providerConfiguration.EventsToIgnore.ToList()
                            });
                        // Manifest events are decoded only where a source reads the session (not in
                        // file sessions).
                        if (!IsManifestBasedConfig(providerConfiguration) || EtwTraceEventSource == null)
                        {
                            continue;
                        }
                        if (DynamicTraceEventParser == null)
                        {
                            DynamicTraceEventParser = new DynamicTraceEventParser(EtwTraceEventSource);
                        }
                        var providerManifest = new ProviderManifest(providerConfiguration.ManifestFilePath);
                        providerManifest.ValidateManifest();
                        DynamicTraceEventParser.AddDynamicProvider(providerManifest,false);
                    }
                    // The signal is set before ProcessData so that Start returns while ProcessData
                    // keeps running; clearing the list means failures from before a successful
                    // start are not reported later.
                    m_StartManualResetEventSlim.Set();
                    exceptions.Clear();
                    // A true result means start another session: the start signal is reset and
                    // resources are released before the loop continues; the parser is made anew on
                    // the next source.
                    if (ProcessData())
                    {
                        m_StartManualResetEventSlim.Reset();
                        DisposeTraceEventSession();
                        DisposeEtwTraceEventSource();
                        DynamicTraceEventParser = null;
                        continue;
                    }
                    // A false result ends the loop without an error.
                    break;
                }
                catch (Exception ex)
                {
                    // An exception from CreateTraceEventSession, EnableProvider or ProcessData
                    // counts as one attempt, and the loop tries again with a new session.
                    exceptions.Add(ex);
                }
            }
            // Exceptions remain here only when the last attempt failed. The fields are set to null
            // so later disposal has nothing to stop, and throwing faults the task that Start
            // watches.
            if (exceptions.Any())
            {
                DisposeTraceEventSession();
                DisposeEtwTraceEventSource();
                TraceEventSession = null;
                EtwTraceEventSource = null;
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Dispose acts only when the collector has started. The flag and the signal are then
        /// cleared under the same lock, so a later Start creates a new task and waits again.
        /// </summary>
        protected void Stop()
        {
            lock (this)
            {
                Dispose();
                m_IsStarted = false;
                m_StartManualResetEventSlim.Reset();
            }
        }

        /// <summary>
        /// Returns early before a successful Start and otherwise cleans up under the lock; it does
        /// not clear m_IsStarted, so only Stop marks the collector as stopped.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (m_IsStarted == false)
                {
                    return;
                }
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A provider id with no configuration counts as not manifest based.
        /// </summary>
        protected bool IsManifestBasedConfig(Guid providerId)
        {
            var provider = GetProviderConfigurationFromProviderId(providerId);
            return IsManifestBasedConfig(provider);
        }

        protected ProviderConfiguration GetProviderConfigurationFromProviderId(Guid providerId)
        {
            return GenericDataConfiguration.ProvidersConfiguration.FirstOrDefault(provider =>
                provider.ProviderId == providerId);
        }

        /// <summary>
        /// Manifest based means a non-empty manifest path that exists on disk at the time of the
        /// call.
        /// </summary>
        private bool IsManifestBasedConfig(ProviderConfiguration providerConfiguration)
        {
            if (providerConfiguration == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(providerConfiguration.ManifestFilePath)
                   && File.Exists(providerConfiguration.ManifestFilePath);
        }

        private Exception ValidateDataAndThrowIfError(GenericDataConfiguration genericDataConfiguration)
        {
            if (genericDataConfiguration == null)
            {
                return new ArgumentException($"{nameof(genericDataConfiguration)} can not be null.");
            }
            if (genericDataConfiguration.ProvidersConfiguration == null)
            {
                return new ArgumentException($"{nameof(genericDataConfiguration.ProvidersConfiguration)} can not be null.");
            }
            if (genericDataConfiguration.ProvidersConfiguration.Any() == false)
            {
                return new ArgumentException($"{nameof(genericDataConfiguration.ProvidersConfiguration)} must have at least 1 valid provider Guid.");
            }
            return null;
        }
        /// <summary>
        /// OnDisposing runs first, while the session is still active, so derived classes can act on
        /// it (the file collector flushes it); the source is then stopped before the session.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnDisposing();
                DisposeEtwTraceEventSource();
                DisposeTraceEventSession();
            }
        }
        /// <summary>
        /// The using statement accepts a null field and disposes the session after Stop; the field
        /// keeps its reference, so callers set it to null when needed.
        /// </summary>
        private void DisposeTraceEventSession()
        {
            using (TraceEventSession)
            {
                TraceEventSession?.Stop(true);
            }
        }

        private void DisposeEtwTraceEventSource()
        {
            using (EtwTraceEventSource)
            {
                EtwTraceEventSource?.StopProcessing();
            }
        }
    }
}
