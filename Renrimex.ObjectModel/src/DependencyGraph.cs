using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Renrimex.ObjectModel
{
  /// <summary>
  /// Whether <see cref="DependencyGraph{T}.DependenciesFor"/> includes the key it was asked about.
  /// </summary>
  internal enum DependenciesIncludeKey
  {
    No,
    Yes
  }

  /// <summary>
  /// Records which items depend on which; enumerates as the groups of direct dependents of each source.
  /// </summary>
  internal class DependencyGraph<T> : IEnumerable<IGrouping<T, T>>
  {
    private readonly Dictionary<T, List<T>> _dependents = new Dictionary<T, List<T>>();

    public void Add(T source, T dependent)
    {
      List<T> list;
      if (!_dependents.TryGetValue(source, out list))
      {
        _dependents[source] = list = new List<T>();
      }
      // A repeated edge is ignored.
      if (!list.Contains(dependent))
      {
        list.Add(dependent);
      }
    }

    /// <summary>
    /// Everything that depends on the key, directly or through other items, each once, nearest first.
    /// </summary>
    public IEnumerable<T> DependenciesFor(T key, DependenciesIncludeKey includeKey)
    {
      // Breadth-first: result is both the queue and the visited set, so cycles end. With A→B, B→C
      // and C→A, asking for A gives A, B, C.
      var result = new List<T> { key };
      for (var i = 0; i < result.Count; i++)
      {
        List<T> list;
        if (_dependents.TryGetValue(result[i], out list))
        {
          result.AddRange(list.Where(item => !result.Contains(item)).ToList());
        }
      }
      // The key is always first, so Skip(1) drops just the key.
      return includeKey == DependenciesIncludeKey.Yes ? result : result.Skip(1);
    }

    public IEnumerator<IGrouping<T, T>> GetEnumerator()
    {
      // Only sources with at least one dependent appear as groups.
      return _dependents.SelectMany(pair => pair.Value, (pair, dependent) => new { pair.Key, dependent })
        .GroupBy(x => x.Key, x => x.dependent).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
