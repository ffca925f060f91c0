/*
 * Fetches the server's manifest of config resources for the current config version. The parsed
 * list is kept in memory and the raw list in key-value storage; then each resource's payload is
 * downloaded through the shared downloader. When no manifest was fetched in this run, the stored
 * one for the same version is read back, so payloads can still be requested without the server.
 * Each public call completes its operation, then the optional callback, with one combined success
 * flag.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using MiniJsonEL;
using UnityEngine;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// A named config resource of the manifest; Payload is its download once loaded.
    /// </summary>
    public class RemoteConfigResource
    {
        public string Name { get; private set; }
        public PayloadDescription PayloadDescription { get; private set; }
        public WWW Payload { get; internal set; }

        internal static RemoteConfigResource CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            string name;
            PayloadDescription payload = PayloadDescription.CreateFromDataTree(dataTree);
            // A resource needs both a name and a payload url. Missing either gives null, which
            // ReadResources drops.
            return dataTree.TryGetTypedValue("name", out name) && payload != null ? new RemoteConfigResource { Name = name, PayloadDescription = payload } : null;
        }
    }

    /// <summary>
    /// Remote config: the server's manifest of config resources for AppVersionForConfigs, and
    /// their payloads (asset bundles, kept in the download cache). The last manifest is stored, so
    /// the cached payloads can be loaded when the server cannot be reached.
    /// </summary>
    public class RemoteConfigService : OnlineService
    {
        /// <summary>
        /// The config version is appended to this key, so version 12 is stored under
        /// "PCUB_rc_manifest_12" and each version keeps its own manifest.
        /// </summary>
        private const string c_manifestStorageKey = "PCUB_rc_manifest_";

        public int AppVersionForConfigs { get; set; }

        private List<RemoteConfigResource> m_resources;

        /// <summary>
        /// Fetches the manifest and then, unless manifestOnly, the payloads; the result tells
        /// whether all of it worked.
        /// </summary>
        public AsyncPCubedOperation<bool> RequestLatestConfig(bool manifestOnly, Action<bool> onDone)
        {
            Request request = new Request("/config/manifest", m_serviceManager.GetService<UserService>().CurrentUser);
            request.RequiresSession = false;
            request.SetArgument("config_version", AppVersionForConfigs);
            AsyncPCubedOperation<bool> operation = new AsyncPCubedOperation<bool>(request);
            request.SetCompleteCallback(r =>
            {
                IList<object> resources;
                if (!r.IsSuccessful || !r.ResponseData.TryGetTypedValue("resources", out resources))
                {
                    Finish(operation, onDone, false);
                    return;
                }

                // The parsed list replaces any earlier one, while the raw array is what gets
                // stored; KnownResources parses that array again when it reads it back.
                m_resources = ReadResources(resources);
                KeyValueStorage.SetValue(c_manifestStorageKey + AppVersionForConfigs, Json.Serialize(resources));
                KeyValueStorage.Flush();
                // With manifestOnly the payloads are left as they were, and success means only
                // that the manifest arrived.
                if (manifestOnly)
                {
                    Finish(operation, onDone, true);
                }
                else
                {
                    DownloadConfigPayloads(success => Finish(operation, onDone, success));
                }
            });
            m_requestManager.SendRequest(request);
            return operation;
        }

        /// <summary>
        /// Null when no known resource has that name.
        /// </summary>
        public RemoteConfigResource GetResource(string name)
        {
            return KnownResources.Find(resource => resource.Name == name);
        }

        /// <summary>
        /// Loads every resource's payload of the last manifest, from the cache when it holds that
        /// version.
        /// </summary>
        public AsyncPCubedOperation<bool> DownloadConfigPayloads(Action<bool> onDone)
        {
            AsyncPCubedOperation<bool> operation = new AsyncPCubedOperation<bool>(null);
            List<RemoteConfigResource> resources = KnownResources;
            // remaining counts outstanding downloads. With none, the operation finishes at once
            // and the loop below does nothing.
            int remaining = resources.Count;
            bool success = true;
            if (remaining == 0)
            {
                Finish(operation, onDone, true);
            }
            foreach (RemoteConfigResource resource in resources)
            {
                // The resource is passed as context and cast back in the callback, which sets that
                // resource's Payload.
                CoreObjectManager.Downloader.DownloadPayload(resource.PayloadDescription, resource, (context, download) =>
                {
                    // A null or empty WWW error counts as loaded. A failed download sets Payload
                    // to null, dropping any earlier payload.
                    bool loaded = string.IsNullOrEmpty(download.error);
                    ((RemoteConfigResource)context).Payload = loaded ? download : null;
                    success &= loaded;
                    // Finish runs once, on the last callback. With three resources and one failed
                    // download, success is false once the third reports.
                    if (--remaining == 0)
                    {
                        Finish(operation, onDone, success);
                    }
                });
            }
            return operation;
        }

        private List<RemoteConfigResource> KnownResources
        {
            get
            {
                // Loaded at most once: m_resources stays set after the first read or after a
                // fetched manifest.
                if (m_resources == null)
                {
                    string stored = (string)KeyValueStorage.GetValue(c_manifestStorageKey + AppVersionForConfigs, string.Empty);
                    // Nothing stored, or stored text that is not a JSON array, gives an empty list
                    // rather than null.
                    m_resources = ReadResources(string.IsNullOrEmpty(stored) ? new List<object>() : Json.Deserialize(stored) as IList<object> ?? new List<object>());
                }
                return m_resources;
            }
        }

        private static List<RemoteConfigResource> ReadResources(IList<object> resourceTrees)
        {
            List<RemoteConfigResource> resources = new List<RemoteConfigResource>();
            foreach (object resourceTree in resourceTrees)
            {
                RemoteConfigResource resource = resourceTree is IDictionary<string, object> ? RemoteConfigResource.CreateFromDataTree((IDictionary<string, object>)resourceTree) : null;
                if (resource != null)
                {
                    resources.Add(resource);
                }
            }
            return resources;
        }

        private static void Finish(AsyncPCubedOperation<bool> operation, Action<bool> onDone, bool success)
        {
            // The operation completes before onDone, so a coroutine yielding its Wait() ends with
            // the same result the callback gets.
            operation.Complete(success);
            if (onDone != null)
            {
                onDone(success);
            }
        }
    }
}
