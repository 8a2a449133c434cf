/*
 * Loads an array of descriptors as one asset and keeps a read-only index by name, rebuilt whenever
 * the asset reloads. Subclasses may override InitializeIndexing to add their own indexes; it also
 * runs from the constructor.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Collections;

namespace Overburdened.Components
{
	public class DescriptorDatabase<T> where T : Descriptor
	{
		public DescriptorDatabase(AssetProvider assets, string name)
		{
			Descriptors = assets.Load<T[]>(name);
			
			Descriptors.OnReload += (a, p) => InitializeIndexing();
			
			InitializeIndexing();
		}
		
		
		
		protected virtual void InitializeIndexing()
		{
			IndexingByName = InitializeIndexingByName();
		}
		
		private ReadOnlyDictionary<string, T> InitializeIndexingByName()
		{
			T[] descriptors = Descriptors.Value;
			
			Dictionary<string, T> indexing = new Dictionary<string, T>(descriptors.Length);
			
			foreach(T d in descriptors)
			{
				// Dictionary.Add throws on a duplicate or null key, so every descriptor needs a
				// unique, non-null name.
				indexing.Add(d.Name, d);
			}
			
			return indexing.AsReadOnly();
		}
		
		
		
		public Asset<T[]> Descriptors { get; private set; }
		
		public ReadOnlyDictionary<string, T> IndexingByName { get; private set; }
	}
}
