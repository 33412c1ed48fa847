/*
 * Two set-based filters decide whether a resource type may pass, and they store opposite things.
 * The inclusive filter stores the allowed types and passes only those; the exclusive filter stores
 * the forbidden types and passes everything else. Add and Remove keep the same meaning on both, so
 * on the exclusive filter adding a type un-forbids it and removing one forbids it.
 * GetResourcesMask returns the stored set, which means allowed types for one filter and forbidden
 * types for the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game
{
    public interface IResourcesFilter
    {
        public const string AnyFilterName = "Any";
        public const string NoneFilterName = "None";

        /// <summary>
        /// Any is an empty exclusive filter that passes every type, and None is an empty inclusive
        /// filter that passes none. Both are single shared instances, so changing their types
        /// changes them for every holder.
        /// </summary>
        public static readonly IResourcesFilter Any = new ExclusiveResourceFilter();
        public static readonly IResourcesFilter None = new InclusiveResourceFilter();

        void AddResourceType(string resourceType);
        void AddResourceTypes(IEnumerable<string> types);
        void RemoveResourceType(string resourceType);
        void RemoveResourceTypes(params string[] types);
        bool Contains(string type);
        string[] GetResourcesMask();
    }

    public class InclusiveResourceFilter : IResourcesFilter
    {
        private readonly HashSet<string> _allowedResourcesMask;

        public InclusiveResourceFilter() { _allowedResourcesMask = new HashSet<string>(); }
        public InclusiveResourceFilter(IEnumerable<string> types) : this() => AddResourceTypes(types);
        public InclusiveResourceFilter(string resourceKey) : this() => AddResourceType(resourceKey);

        public void AddResourceType(string resourceType) => _allowedResourcesMask.Add(resourceType);

        public void AddResourceTypes(IEnumerable<string> types)
        {
            foreach (string type in types)
                _allowedResourcesMask.Add(type);
        }

        public void RemoveResourceType(string resourceType)
        {
            _allowedResourcesMask.Remove(resourceType);
        }

        public void RemoveResourceTypes(params string[] types)
        {
            foreach (string type in types)
                _allowedResourcesMask.Remove(type);
        }

        public bool Contains(string type) => _allowedResourcesMask.Contains(type);
        /// <summary>
        /// Copies the allowed set; its order follows HashSet enumeration.
        /// </summary>
        public string[] GetResourcesMask() => _allowedResourcesMask.ToArray();
    }

    public class ExclusiveResourceFilter : IResourcesFilter
    {
        private readonly HashSet<string> _forbiddenResourcesMask;

        public ExclusiveResourceFilter() { _forbiddenResourcesMask = new HashSet<string>(); }

        /// <summary>
        /// Allowing a type here means taking it out of the forbidden set.
        /// </summary>
        public void AddResourceType(string resourceType) => _forbiddenResourcesMask.Remove(resourceType);

        public void AddResourceTypes(IEnumerable<string> types)
        {
            foreach (string type in types)
                _forbiddenResourcesMask.Remove(type);
        }

        public void RemoveResourceType(string resourceType)
        {
            _forbiddenResourcesMask.Add(resourceType);
        }

        public void RemoveResourceTypes(params string[] types)
        {
            foreach (string type in types)
                _forbiddenResourcesMask.Add(type);
        }

        public bool Contains(string type) => !_forbiddenResourcesMask.Contains(type);
        public string[] GetResourcesMask() => _forbiddenResourcesMask.ToArray();
    }
}
