/*
 * Maps source tile ids to auto-tiling rules and converts neighbor directions to and from a
 * one-byte setup id, with one bit for each direction's position in
 * DirectionExtension.DistinctEightWay. SourceRuleDictionary holds the Rule for each source tile id
 * and reads and writes it as XML. It writes each distinct Rule instance once and lists the other
 * tile ids that share it as ranges or lists. A Rule holds a set of neighbor ids, a Discard bit
 * mask and a NeighborSetupMapping from setup id to target tile id. TryGetTileIdMapping clears the
 * Discard bits before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using SolvaRel.Collections;
using SolvaRel.Physics;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

using XmlSerializer = SolvaRel.Utility.Xml.XmlSerializer;

namespace SolvaRel.World {
	public class AutoTileRules {
		#region Serialization Constants
		private const string AttributeTileId = "tileId";
		#endregion

		#region Fields
		private SourceRuleDictionary sourceRules;
		#endregion
		#region Constructors
		public AutoTileRules()
			: this(new SourceRuleDictionary()) {
		}

		public AutoTileRules(SourceRuleDictionary sourceRules) {
			SourceRules = sourceRules;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sets the bit whose position is the direction's index in DistinctEightWay. An empty call
		/// yields 0, and a repeated direction changes nothing because OR is idempotent. For
		/// example, the directions at indices 0 and 2 give 1 | 4 = 5.
		/// </summary>
		public static byte DirectionsToNeighborSetupId(params Direction[] directions) {
			byte neighborSetupId = 0;
			ReadOnlyCollection<Direction> directionDistinctEightWay = DirectionExtension.DistinctEightWay;

			foreach (Direction direction in directions) {
				// A value that is not one distinct eight-way direction has no single index in
				// DistinctEightWay, so it is rejected before IndexOf is used.
				Throw.Argument.If(!direction.IsDistinctEightWay(), "Directions must be distinct \"eight-way\" values!", "directions");

				int neighborDirectionIndex = directionDistinctEightWay.IndexOf(direction);
				neighborSetupId |= (byte) (1 << neighborDirectionIndex);
			}

			return neighborSetupId;
		}

		/// <summary>
		/// Inverse of DirectionsToNeighborSetupId. It tests the low bit and then shifts, so the
		/// result follows DistinctEightWay order and bits at or above its Count are ignored. For
		/// example, 5 returns the directions at indices 0 and 2.
		/// </summary>
		public static Direction[] NeighborSetupIdToDirections(byte neighborSetupId) {
			List<Direction> directions = new List<Direction>();
			ReadOnlyCollection<Direction> directionDistinctEightWay = DirectionExtension.DistinctEightWay;

			for (int i = 0; i < directionDistinctEightWay.Count; i++) {
				if ((neighborSetupId & 0x01) == 0x01) {
					directions.Add(directionDistinctEightWay[i]);
				}

				neighborSetupId >>= 1;
			}

			return directions.ToArray();
		}
		#endregion

		#region Properties
		public SourceRuleDictionary SourceRules {
			get {
				return sourceRules;
			}
			set {
				NonNullable.Set(ref sourceRules, value);
			}
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Stores the rule for each source tile id, and several keys may hold the same Rule
		/// instance. In XML a Source element either carries tileId with a full Rule child, or
		/// carries ruleId with List and Range children naming more tile ids that reuse the rule
		/// stored under that id.
		/// </summary>
		[Serializable]
		public class SourceRuleDictionary : SerializableDictionary<int, Rule> {
			#region Serialization Constants
			private const string ElementSource = "Source";
			private const string ElementRule = "Rule";
			private const string ElementList = "List";
			private const string ElementRange = "Range";

			private const string AttributeRuleId = "ruleId";
			#endregion

			#region Constructors
			public SourceRuleDictionary()
				: base() {
			}

			protected SourceRuleDictionary(SerializationInfo info, StreamingContext context)
				: base(info, context) {
			}
			#endregion

			#region Methods
			#region Reading
			public override void ReadXml(XmlReader reader) {
				if (reader.ReadNonEmptyStartElement()) {
					while (reader.NodeType == XmlNodeType.Element) {
						if (reader.Name == ElementSource) {
							// Attributes must be read here, while the reader is still on the
							// Source start element, because the helpers below move past it.
							string tileId = reader.GetAttribute(AttributeTileId);

							if (tileId != null) {
								ReadXmlRule(reader, int.Parse(tileId));
							}
							else {
								ReadXmlSharedRule(reader);
							}

							reader.ReadEndElement();
						}
						else {
							reader.ThrowInvalidNodeFoundException();
						}
					}

					reader.ReadEndElement();
				}
			}

			private void ReadXmlRule(XmlReader reader, int tileId) {
				// Enters the Source element, so the reader must now be on its single Rule child.
				// Any further content makes the ReadEndElement in ReadXml fail.
				ThrowOnEmptySourceElement(reader);

				if (reader.NodeType != XmlNodeType.Element) {
					reader.ThrowXmlException("No \"{1}\" child element found in \"{0}\" element!", ElementSource, ElementRule);
				}

				if (reader.Name != ElementRule) {
					reader.ThrowInvalidNodeFoundException();
				}

				Rule rule = XmlSerializerCache.Instance.Get<Rule>().Deserialize(reader) as Rule;
				Add(tileId, rule);
			}

			private void ReadXmlSharedRule(XmlReader reader) {
				// The attribute is read before ThrowOnEmptySourceElement moves the reader off the
				// start element. The indexer needs the tileId Source that defines ruleId to appear
				// earlier in the document, and WriteXml writes them in that order.
				int ruleId = int.Parse(reader.GetRequiredAttribute(AttributeRuleId));
				Rule rule = base[ruleId];

				ThrowOnEmptySourceElement(reader);
				List<int> sourceIds = ReadXmlSharedRuleSourceIds(reader);

				// Every listed id receives the same Rule instance, not a copy.
				foreach (int sourceId in sourceIds) {
					Add(sourceId, rule);
				}
			}

			private List<int> ReadXmlSharedRuleSourceIds(XmlReader reader) {
				List<int> sourceIds = new List<int>();

				if (reader.NodeType != XmlNodeType.Element) {
					reader.ThrowXmlException("No child element(s) found in \"{0}\" element!", ElementSource);
				}

				// Any number of List and Range children may be mixed, and the loop ends at the
				// Source end element.
				while (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
						case ElementList:
							sourceIds.AddRange(reader.ReadElementContentAs<int[]>());
							break;
						case ElementRange:
							int[] range = reader.ReadElementContentAs<int[]>();

							if (range.Length != 2) {
								reader.ThrowXmlException("Range must be given as two integers separated by white-space character(s)!");
							}

							// The range is inclusive, so "3 6" adds 3, 4, 5 and 6. A start greater
							// than the end adds nothing.
							for (int i = range[0]; i <= range[1]; i++) {
								sourceIds.Add(i);
							}
							break;
						default:
							reader.ThrowInvalidNodeFoundException();
							break;
					}
				}

				return sourceIds;
			}

			/// <summary>
			/// Both forms of Source need child content, so an empty Source element is an error.
			/// </summary>
			private void ThrowOnEmptySourceElement(XmlReader reader) {
				if (!reader.ReadNonEmptyStartElement()) {
					reader.ThrowXmlException("Empty \"{0}\" element found!", ElementSource);
				}
			}
			#endregion

			/// <summary>
			/// Rule does not override Equals, so sourceIdByRule groups keys by instance identity.
			/// The first key seen for an instance is written in full and becomes the ruleId for
			/// later keys with that instance. For example, {1:A, 2:B, 3:A, 4:A} writes tileId 1
			/// with A, tileId 2 with B, then ruleId 1 listing 3 and 4.
			/// </summary>
			public override void WriteXml(XmlWriter writer) {
				XmlSerializer ruleSerializer = XmlSerializerCache.Instance.Get<Rule>();
				Dictionary<Rule, int> sourceIdByRule = new Dictionary<Rule, int>();
				MultiValueDictionary<int, int> shareRules = new MultiValueDictionary<int, int>();

				foreach (KeyValuePair<int, Rule> kvp in this) {
					if (!sourceIdByRule.ContainsKey(kvp.Value)) {
						WriteXmlRule(writer, ruleSerializer, kvp.Key, kvp.Value);
						sourceIdByRule.Add(kvp.Value, kvp.Key);
					}
					else {
						shareRules.Add(sourceIdByRule[kvp.Value], kvp.Key);
					}
				}

				// Shared Sources are written only after every full rule, so the reader has already
				// stored each ruleId when it reaches them.
				foreach (int ruleId in shareRules.Keys) {
					WriteXmlSharedRule(writer, shareRules, ruleId);
				}
			}

			private void WriteXmlRule(XmlWriter writer, XmlSerializer ruleSerializer, int tileId, Rule rule) {
				writer.WriteStartElement(ElementSource);
				writer.WriteAttributeString(AttributeTileId, tileId.ToString());
				ruleSerializer.Serialize(writer, rule, XmlSerializerCache.EmptyNamespaces);
				writer.WriteEndElement();
			}

			private void WriteXmlSharedRule(XmlWriter writer, MultiValueDictionary<int, int> sharedRules, int ruleId) {
				writer.WriteStartElement(ElementSource);
				writer.WriteAttributeString(AttributeRuleId, ruleId.ToString());
				WriteXmlSharedRuleSourceIds(writer, sharedRules[ruleId]);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Sorts a copy of the ids. Since keys are distinct, max - min == count - 1 means one
			/// contiguous run, written as one Range. For example, 3 4 5 gives 5 - 3 == 2, and a
			/// single id 7 gives the Range "7 7".
			/// </summary>
			private void WriteXmlSharedRuleSourceIds(XmlWriter writer, ICollection<int> sourceIds) {
				if (sourceIds.Count > 0) {
					List<int> sortedSourceIds = new List<int>(sourceIds);
					sortedSourceIds.Sort();

					int lastSourceIdSortIndex = sortedSourceIds.Count - 1;
					
					if (sortedSourceIds[lastSourceIdSortIndex] - sortedSourceIds[0] == lastSourceIdSortIndex) {
						//Single range:
						WriteXmlSharedRuleSourceIdsRange(writer, sortedSourceIds[0], sortedSourceIds[lastSourceIdSortIndex]);
					}
					else {
						//Multiple ranges:
						WriteXmlSharedRuleSourceIdsRanges(writer, sortedSourceIds);

						// Holds whatever WriteXmlSharedRuleSourceIdsRanges left in the list,
						// written as a single List after the Range elements.
						if (sortedSourceIds.Count > 0) {
							//Remaining list:
							WriteXmlSharedRuleSourceIdsList(writer, sortedSourceIds);
						}
					}
				}
			}

			/// <summary>
			/// Removes each run of three or more consecutive ids, once a mismatch ends it, from the
			/// list and writes it as a Range, leaving shorter runs in place. A run that reaches the
			/// end of the list is never ended by a mismatch, so it stays in the list. For example,
			/// 1 2 3 7 9 writes Range "1 3" and leaves 7 9.
			/// </summary>
			private void WriteXmlSharedRuleSourceIdsRanges(XmlWriter writer, List<int> sourceIds) {
				int rangeStart = 0;

				for (int i = 1; i < sourceIds.Count; i++) {
					// Checks whether sourceIds[i] still continues the run that starts at
					// rangeStart.
					if (sourceIds[rangeStart] + (i - rangeStart) != sourceIds[i]) {
						if (i - rangeStart > 2) {
							//Range of 3 or more:
							WriteXmlSharedRuleSourceIdsRange(writer, sourceIds[rangeStart], sourceIds[i - 1]);
							sourceIds.RemoveRange(rangeStart, i - rangeStart);
							// After the removal, the next id sits at rangeStart. Setting i to
							// rangeStart lets the loop increment resume one past it, with
							// rangeStart unchanged.
							i = rangeStart;
						}
						else {
							//Less than range of 3 most likely not worth writing as a range; keep in list:
							rangeStart = i;
						}
					}
				}
			}

			private void WriteXmlSharedRuleSourceIdsRange(XmlWriter writer, int start, int end) {
				writer.WriteStartElement(ElementRange);
				writer.WriteValue(string.Format("{0} {1}", start, end));
				writer.WriteEndElement();
			}

			private void WriteXmlSharedRuleSourceIdsList(XmlWriter writer, List<int> sourceIds) {
				writer.WriteStartElement(ElementList);
				writer.WriteValue(string.Join(" ", sourceIds));
				writer.WriteEndElement();
			}
			#endregion
		}

		/// <summary>
		/// Chooses a target tile id from the set of neighbor directions around a tile. Neighbors
		/// holds ids, and Mapping holds setup id to tile id pairs.
		/// </summary>
		public class Rule {
			#region Fields
			private HashSet<int> neighbors;
			private NeighborSetupMapping mapping;
			#endregion
			#region Constructors
			public Rule()
				: this(new HashSet<int>(), new NeighborSetupMapping()) {
			}

			public Rule(HashSet<int> neighbors, NeighborSetupMapping mapping) {
				Neighbors = neighbors;
				Mapping = mapping;
				// Defaults to true, so ShouldSerializeDiscardNonCardinalsWithoutAdjacents writes
				// the flag only when it has been turned off.
				DiscardNonCardinalsWithoutAdjacents = true;
			}
			#endregion

			#region Methods
			public bool TryGetTileIdMapping(byte neighborSetupId, out int tileId) {
				// Clears every Discard bit first, so setups that differ only in discarded
				// directions share one entry. For example, with FourWayDiscard a setup that
				// includes UpRight is looked up without that bit.
				byte maskedNeighborSetupId = (byte) (neighborSetupId & ~Discard);

				if (Mapping.TryGetValue(maskedNeighborSetupId, out tileId)) {
					return true;
				}

				// Replaces the 0 that a failed TryGetValue leaves, so a miss reads as -1.
				tileId = -1;
				return false;
			}
			#region Needed for XML Serialization:
			/// <summary>
			/// Keeps the raw Neighbors, the get-less NeighborsRanges and the numeric Discard out of
			/// the output. The string forms are written only when they hold data.
			/// </summary>
			public bool ShouldSerializeNeighbors() {
				return false;
			}

			public bool ShouldSerializeNeighborsString() {
				return Neighbors.Count > 0;
			}

			public bool ShouldSerializeNeighborsRanges() {
				return false;
			}

			public bool ShouldSerializeDiscard() {
				return false;
			}

			public bool ShouldSerializeDiscardString() {
				return Discard != 0;
			}

			public bool ShouldSerializeDiscardNonCardinalsWithoutAdjacents() {
				return !DiscardNonCardinalsWithoutAdjacents;
			}

			public bool ShouldSerializeMapping() {
				return Mapping.Count > 0;
			}
			#endregion
			#endregion

			#region Properties
			public HashSet<int> Neighbors {
				get {
					return neighbors;
				}
				set {
					NonNullable.Set(ref neighbors, value);
				}
			}

			[XmlElement("NeighborsList")]
			public string NeighborsString {
				get {
					return string.Join(" ", Neighbors);
				}
				set {
					// Adds to the existing set without clearing it, so a NeighborsList and Range
					// items from the same element merge. For example, "1 2 5" adds 1, 2 and 5.
					string[] values = value.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);

					foreach (string val in values) {
						Neighbors.Add(int.Parse(val));
					}
				}
			}

			[XmlArray]
			[XmlArrayItem("Range")]
			public string[] NeighborsRanges {
				get {
					// Exists only so ranges can be read from XML. Ranges are never written back,
					// because Neighbors is written as NeighborsList.
					throw new InvalidOperationException("The \"NeighborsRanges\" property of the rule can only be set!");
				}
				set {
					foreach (string range in value) {
						string[] values = range.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);

						Throw.Argument.If(values.Length != 2, "NeighborsRanges must be given as two integers separated by a white-space character(s)!");

						int start = int.Parse(values[0]);
						int end = int.Parse(values[1]);

						// Inclusive on both ends, just like the source-id Range.
						for (int i = start; i <= end; i++) {
							Neighbors.Add(i);
						}
					}
				}
			}

			public byte Discard {
				get;
				set;
			}

			[XmlElement("DiscardDirections")]
			public string DiscardString {
				get {
					// Writes the direction names of the set bits in DistinctEightWay order. The
					// setter parses whitespace-separated names back into the same mask.
					return string.Join(" ", NeighborSetupIdToDirections(Discard));
				}
				set {
					Discard = DirectionsToNeighborSetupId(Array.ConvertAll(value.Split(null as char[], StringSplitOptions.RemoveEmptyEntries), Enum<Direction>.ParseName));
				}
			}

			public bool DiscardNonCardinalsWithoutAdjacents {
				get;
				set;
			}

			public NeighborSetupMapping Mapping {
				get {
					return mapping;
				}
				set {
					NonNullable.Set(ref mapping, value);
				}
			}
			#endregion

			#region Constants
			/// <summary>
			/// Mask of the four directions LeftUp, UpRight, RightDown and DownLeft. Used as
			/// Discard, it makes lookups ignore them.
			/// </summary>
			public static readonly byte FourWayDiscard = DirectionsToNeighborSetupId(
				Direction.LeftUp,
				Direction.UpRight,
				Direction.RightDown,
				Direction.DownLeft
			);
			#endregion

			#region Nested Types
			/// <summary>
			/// Each Target element maps one direction set to a tile id. An optional powerset
			/// attribute names extra directions, and every non-empty combination of them added to
			/// the base set gets the same tile id.
			/// </summary>
			[Serializable]
			[System.Diagnostics.DebuggerTypeProxy(typeof(NeighborSetupMappingDebugView))]
			[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
			public class NeighborSetupMapping : SerializableDictionary<byte, int> {
				#region Serialization Constants
				private const string ElementTarget = "Target";
				#endregion

				#region Constructors
				public NeighborSetupMapping()
					: base() {
				}

				protected NeighborSetupMapping(SerializationInfo info, StreamingContext context)
					: base(info, context) {
				}
				#endregion

				#region Methods
				#region Reading
				public override void ReadXml(XmlReader reader) {
					if (reader.ReadNonEmptyStartElement()) {
						while (reader.NodeType == XmlNodeType.Element) {
							if (reader.Name == ElementTarget) {
								ReadXmlTarget(reader);
							}
							else {
								reader.ThrowInvalidNodeFoundException();
							}
						}

						reader.ReadEndElement();
					}
				}

				private void ReadXmlTarget(XmlReader reader) {
					string tileIdAttribute = reader.GetRequiredAttribute(AttributeTileId);
					int tileId = int.Parse(tileIdAttribute);

					// Both attributes are read before ReadElementContentAsString, which moves the
					// reader past the element.
					string powersetAttribute = reader.GetAttribute("powerset");
					string directionsString = reader.ReadElementContentAsString();
					Direction[] directions = DirectionsFromString(directionsString);

					if (string.IsNullOrWhiteSpace(powersetAttribute)) {
						ReadXmlAddMapping(reader, directions, tileId, directionsString, tileIdAttribute);
					}
					else {
						ReadXmlAddPowerSetMapping(reader, powersetAttribute, directions, tileId, directionsString, tileIdAttribute);
					}
				}

				private void ReadXmlAddMapping(XmlReader reader, Direction[] directions, int tileId, string directionsString, string tileIdAttribute) {
					byte neighborSetupId = DirectionsToNeighborSetupId(directions);

					//Safety checks 1:
					if (ContainsKey(neighborSetupId)) {
						reader.ThrowXmlException("Already contains a mapping ({0}) for neighbor setup id: {1} - {2}", this[neighborSetupId], directionsString, tileIdAttribute);
					}

					this[neighborSetupId] = tileId;
				}

				/// <summary>
				/// For powerset "A B" over content D, this maps D+A+B, D+B, D+A and then D alone,
				/// all to tileId.
				/// </summary>
				private void ReadXmlAddPowerSetMapping(XmlReader reader, string powersetAttribute, Direction[] directions, int tileId, string directionsString, string tileIdAttribute) {
					List<Direction> powerSetDirections = DirectionsFromString(powersetAttribute).ToList();
					List<List<Direction>> powerSet = CalculatePowerSet(powerSetDirections);

					//Add all the power set mappings:
					foreach (List<Direction> powerSubSet in powerSet) {
						List<Direction> subMapping = new List<Direction>(directions);
						subMapping.AddRange(powerSubSet);

						ReadXmlAddMapping(reader, subMapping.ToArray(), tileId, directionsString, tileIdAttribute);
					}

					//Add actual mapping:
					ReadXmlAddMapping(reader, directions, tileId, directionsString, tileIdAttribute);
				}

				private Direction[] DirectionsFromString(string directionsString) {
					return Array.ConvertAll(directionsString.Split(null as char[], StringSplitOptions.RemoveEmptyEntries), Enum<Direction>.ParseName);
				}

				/// <summary>
				/// Starts with the whole set and removes one element at a time with
				/// CalculateSubSets. Singletons are never reduced, so every non-empty subset
				/// appears once and the empty set never does. For example, three directions give 7
				/// subsets.
				/// </summary>
				private List<List<Direction>> CalculatePowerSet(List<Direction> set) {
					List<List<Direction>> powerset = new List<List<Direction>>();

					powerset.Add(set);

					if (set.Count > 1) {
						CalculateSubSets(powerset, set);
					}

					return powerset;
				}

				private void CalculateSubSets(List<List<Direction>> powerset, List<Direction> set) {
					for (int i = 0; i < set.Count; i++) {
						List<Direction> subSet = new List<Direction>(set);
						subSet.RemoveAt(i);

						//Add current subset and recurse deeper if added [is not a duplicate]:
						if (AddSubSetIfNotContained(powerset, subSet)) {
							if (subSet.Count > 1) {
								CalculateSubSets(powerset, subSet);
							}
						}
					}
				}

				private bool AddSubSetIfNotContained(List<List<Direction>> powerset, List<Direction> subSet) {
					foreach (List<Direction> existingSet in powerset) {
						if (SubSetsEquivalent(existingSet, subSet)) {
							return false;
						}
					}

					powerset.Add(subSet);
					return true;
				}

				/// <summary>
				/// Compares as sets regardless of order. This assumes neither list repeats a
				/// direction, which holds for subsets of one parsed list without repeats.
				/// </summary>
				private bool SubSetsEquivalent(List<Direction> set1, List<Direction> set2) {
					if (set1.Count == set2.Count) {
						foreach (Direction direction in set1) {
							if (!set2.Contains(direction)) {
								return false;
							}
						}

						return true;
					}

					return false;
				}
				#endregion
				public override void WriteXml(XmlWriter writer) {
					XmlSerializerCache.Instance.Get<Rule>();

					foreach (KeyValuePair<byte, int> mapping in this) {
						writer.WriteStartElement(ElementTarget);
						writer.WriteAttributeString(AttributeTileId, mapping.Value.ToString());
						// Writes every entry in plain form without a powerset attribute, so the
						// expanded entries come back individually when the XML is read again.
						writer.WriteValue(string.Join(" ", NeighborSetupIdToDirections(mapping.Key)));
						writer.WriteEndElement();
					}
				}
				#endregion

				#region Properties
				[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
				private string DebuggerDisplay {
					get {
						return string.Format("Count = {0}", Count);
					}
				}
				#endregion
			}

			/// <summary>
			/// Debugger proxy that shows each key as its direction names next to its target tile
			/// id.
			/// </summary>
			public class NeighborSetupMappingDebugView {
				#region Fields
				private NeighborSetupMapping mapping;
				#endregion
				#region Constructors
				public NeighborSetupMappingDebugView(NeighborSetupMapping mapping) {
					Throw.ArgumentNull.IsNull(mapping, "mapping");

					this.mapping = mapping;
				}
				#endregion

				#region Properties
				[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
				private KeyValuePair<string, int>[] Items {
					get {
						return mapping.Select((item) => {
							Direction[] directions = NeighborSetupIdToDirections(item.Key);
							return new KeyValuePair<string, int>(string.Join(" ", directions.Select(Enum<Direction>.GetName)), item.Value);
						}).ToArray();
					}
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
}
