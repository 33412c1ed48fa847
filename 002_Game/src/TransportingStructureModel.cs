/*
 * Static description of a transporting structure, parsed from a dictionary into one PortConfig per
 * port plus a set of special tags. Ports come from parallel arrays indexed alike, and each port's
 * resource filter is built from its filter string. The second constructor takes ready-made port
 * configs and has no tags.
 */
using Core;
using ModelService;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Game
{
    public readonly struct TransportingStructureModel : IItemModel
    {
        public readonly PortConfig[] PortsList;
        public readonly HashSet<string> SpecialTags;
        public const string BalancerTag = "balancer";

        private readonly string _id;

        private const string AnyFilterString = "Any";
        private const string NoneFilterString = "None";

        private const char SpecialTagsSplitChar = ';';

        public string Id => _id;

        public TransportingStructureModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);

            ParseUtil.TryGetArray(ht, "PortTypesList", out string[] portsTypesList);
            ParseUtil.TryGetArray(ht, "ConnectionTypesList", out string[] connectionTypesList);
            ParseUtil.TryGetArray(ht, "FlowSpeedList", out float[] flowSpeedList);
            ParseUtil.TryGetArray(ht, "LocalPositionsList", out Vector2Int[] positionsList);
            ParseUtil.TryGetArray(ht, "CellSidesList", out string[] orientationsList);
            ParseUtil.TryGetArray(ht, "ResourcesFilterList", out string[] resourcesFilterList);

            // PortTypesList sets the port count, and every other list needs at least that many
            // entries, since each is read at the same index i.
            int length = portsTypesList.Length;
            PortsList = new PortConfig[length];

            // Declared once outside the loop and passed by ref, so each port's parse starts from
            // whatever values the previous port left.
            PortConnectionType connectionType = default;
            PortType portType = default;
            CellSide orientation = default;

            for (int i = 0; i < length; i++)
            {
                ParseUtil.TryParseEnum(connectionTypesList[i], ref connectionType);
                ParseUtil.TryParseEnum(portsTypesList[i], ref portType);
                ParseUtil.TryParseEnum(orientationsList[i], ref orientation);

                string rFilterString = resourcesFilterList[i];
                IResourcesFilter rFilter;

                // Any and None match case-insensitively and map to the shared filter instances.
                if (string.Equals(rFilterString, AnyFilterString, StringComparison.OrdinalIgnoreCase))
                {
                    rFilter = IResourcesFilter.Any;
                }
                else if (string.Equals(rFilterString, NoneFilterString, StringComparison.OrdinalIgnoreCase))
                {
                    rFilter = IResourcesFilter.None;
                }
                else
                {
                    // Any other string is a comma-separated list of allowed ids taken as written,
                    // without trimming: "a,b" allows a and b, but "a, b" allows a and " b".
                    string[] resourceIds = rFilterString.Split(',');
                    List<string> resourceIdsList = new List<string>();

                    foreach (string resourceId in resourceIds)
                    {
                        resourceIdsList.Add(resourceId);
                    }

                    if (resourceIdsList.Count == 0)
                        rFilter = IResourcesFilter.Any;
                    else
                        rFilter = new InclusiveResourceFilter(resourceIdsList);
                }

                PortsList[i] = new PortConfig()
                {
                    ConnectionType = connectionType,
                    TransportationConfig = new PortTransportationConfig()
                    {
                        PortType = portType,
                        FlowSpeed = flowSpeedList[i]
                    },
                    Position = new PortPosition()
                    {
                        CellSide = orientation,
                        GridPos = positionsList[i],
                    },
                    ResourcesFilter = rFilter
                };
            }

            // Tags are split on semicolons and matched as exact strings; a missing or null value
            // gives an empty set.
            if(ParseUtil.TryGetValue(ht, "SpecialTags", out string specialTags) && specialTags != null)
            {
                SpecialTags = new HashSet<string>(specialTags.Split(SpecialTagsSplitChar));
            }
            else
            {
                SpecialTags = new HashSet<string>();
            }
        }

        public TransportingStructureModel(string id, PortConfig[] portModels)
        {
            _id = id;
            PortsList = portModels;
            SpecialTags = new HashSet<string>();
        }

        /// <summary>
        /// A single port that both receives and sends marks a conveyor or pipe.
        /// </summary>
        public bool IsConveyorOrPipe() => PortsList.Length == 1 && PortsList[0].ConnectionType == PortConnectionType.InOut;
    }
}
