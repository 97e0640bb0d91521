/*
 * Turns the selection criteria into items whose titles come from resource keys on enum attributes,
 * and keeps one static current criterion backed by the preferences. The static constructor builds
 * the items, replaces an unset stored choice with SelectOldest, and caches it; setting Criterion
 * writes the preference and raises CriterionChanged only on a real change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using ToolboxCommon;

namespace FindDuplicates {
  public class SelectionCriterionItem
  {
    public string           Title               { get; }
    public string           AlternativeTitle    { get; }
    public SelectionCriteria Criterion           { get; }

    public SelectionCriterionItem(SelectionCriteria selCrit)
    {
      Criterion = selCrit;
      var ftype = typeof(SelectionCriteria);
      // Reads the attributes from the enum field named after the value; a missing Description
      // yields a null key for the title lookup.
      var field = ftype.GetField(Enum.GetName(ftype, selCrit));
      var descAttr = field.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
      Title = ToolboxApplication.getResouceString(descAttr?.Description);
      var ambAttr = field.GetCustomAttributes(typeof(AmbientValueAttribute), false).FirstOrDefault() as AmbientValueAttribute;
      AlternativeTitle = ToolboxApplication.getResouceString(ambAttr?.Value as string);
      // Falls back to Title when the AmbientValue key is absent or resolves to an empty string.
      if (string.IsNullOrEmpty(AlternativeTitle))
        AlternativeTitle = Title;
    }
  }

  public class SelectionsProvider
  {
    static private SelectionCriteria _criterion;

    static public SelectionsProvider Instance { get; }

    static internal event Action CriterionChanged;

    static public SelectionCriterionItem[] Items { get; }

    static public SelectionCriteria Criterion { get { return _criterion; } set { applyCriterion(value); } }

    static SelectionsProvider()
    {
      Instance = new SelectionsProvider();

      Items = new SelectionCriterionItem[] {
        new SelectionCriterionItem(SelectionCriteria.SelectOldest),
        new SelectionCriterionItem(SelectionCriteria.SelectNewest),
        new SelectionCriterionItem(SelectionCriteria.SelectUnset) };

      // Only the stored starting value is normalised; SelectUnset can still be assigned later
      // through Criterion.
      if (App.Prefs.SelectionType == SelectionCriteria.SelectUnset)
        App.Prefs.SelectionType = SelectionCriteria.SelectOldest;
      _criterion = App.Prefs.SelectionType;
    }

    static private void applyCriterion(SelectionCriteria newCriterion)
    {
      if (_criterion == newCriterion)
        return;
      // Updates the cached value and the saved preference in one chained assignment before
      // notifying listeners.
      _criterion = App.Prefs.SelectionType = newCriterion;
      CriterionChanged?.Invoke();
    }
  }
}
