/*
 * Models an organisation that adjusts fees, holding a default rule plus an ordered list of extra
 * rules that can match on birth date and gender. Each settable property assigns and raises
 * DoDataChanged only when the new value differs, so assigning the same value again sends no
 * notification. ApplyRules runs the default rule first and then lets matching list rules replace
 * the result. HasRules reports whether either part is set up to alter a fee.
 */
#nullable enable
using System;
using System.Collections.Generic;
using lanvevel;
using quariria.model;
using static quariria.viewinterfaces.Statics;

namespace quariria.fin.orgs {
  public class FinancialOrganisation : DataItem {
   private bool _inHosp = false;
   private bool _internal = false;
   private int? _foreColor;
   private int? _backColor;
   protected string _shortCode = "";
   protected string _AppURL = "";
   private string? _encryptKey;
   protected string _role;
   protected Rule _defaultRule;
   protected FinancialOrganisationRules? _financialOrganisationRules;
   protected int? _itemOrgId;
   protected DateTime _startDate;
   protected DateTime _updatedDate;
    public bool InHosp {
      get {
        return _inHosp;
      }
      set {
        if (value != _inHosp) {
          _inHosp = value;
          DoDataChanged();
        }
      }
    }

    public bool Internal {
      get {
        return _internal;
      }
      set {
        if (value != _internal) {
          _internal = value;
          DoDataChanged();
        }
      }
    }

    public int? ForeColor {
      get {
        return _foreColor;
      }
      set {
        if (value != _foreColor) {
          _foreColor = value;
          DoDataChanged();
        }
      }
    }

    public int? BackColor {
      get {
        return _backColor;
      }
      set {
        if (value != _backColor) {
          _backColor = value;
          DoDataChanged();
        }
      }
    }

    public String ShortCode {
      get {
        return _shortCode;
      }
      set {
        if (value != _shortCode) {
          _shortCode = value;
          DoDataChanged();
        }
      }
    }

    public string AppURL {
      get {
        return _AppURL;
      }
      set {
        if (value != _AppURL) {
          _AppURL = value;
          DoDataChanged();
        }
      }
    }

    public string? EncryptKey {
      get {
        return _encryptKey;
      }
      set {
        if (value != _encryptKey) {
          _encryptKey = value;
          DoDataChanged();
        }
      }
    }

    public string Role {
      get {
        return _role;
      }
      set {
        if (value != _role) {
          _role = value;
          DoDataChanged();
        }
      }
    }

    public Rule DefaultRule {
      get {
        return _defaultRule;
      }
    }

    public FinancialOrganisationRules FinancialOrganisationRules {
      get {
        return _financialOrganisationRules!;
      }
    }

    /// <summary>
    /// Every instance starts with a fresh default rule and an empty rule collection, which is what
    /// lets the FinancialOrganisationRules property and the rule methods use the null-forgiving
    /// operator.
    /// </summary>
    public FinancialOrganisation() {
      _defaultRule = new Rule();
      _financialOrganisationRules = new FinancialOrganisationRules();
    }

    public int? ItemOrgId {
      get {
        return _itemOrgId;
      }
      set {
        if (value != _itemOrgId) {
          _itemOrgId = value;
          DoDataChanged();
        }
      }
    }

    public DateTime StartDate {
      get {
        return _startDate;
      }
      set {
        if (value != _startDate) {
          _startDate = value;
          DoDataChanged();
        }
      }
    }

    public DateTime UpdatedDate {
      get {
        return _updatedDate;
      }
      set {
        if (value != _updatedDate) {
          _updatedDate = value;
          DoDataChanged();
        }
      }
    }

    /// <summary>
    /// True when the default rule's scaler is anything but NoChange, or when at least one extra
    /// rule exists, even if no extra rule would match a given patient.
    /// </summary>
    public bool HasRules() {
      if (_defaultRule.Scaler != Scaler.NoChange)
        return true;
      else
        return (_financialOrganisationRules!.List.Count > 0);
    }

    /// <summary>
    /// Starts from the default rule's result. noRounding selects the unrounded variant for both the
    /// default rule and the list rules.
    /// </summary>
    public decimal ApplyRules(decimal fee, DateTime? birthDate, string? gender, bool noRounding) {
      decimal amount;
      if (noRounding)
        amount = _defaultRule.ApplyRuleWithNoRounding(fee);
      else
        amount = _defaultRule.ApplyRule(fee);

      // Each matching rule is applied to the original fee, not to the amount so far, so the last
      // matching rule in list order decides the result. With fee 100, a default rule giving 90 and
      // two matching rules giving 80 then 120, the result is 120; with no match it stays 90.
      foreach (FinancialOrganisationRule rule in _financialOrganisationRules!.List) {
        if (rule.RuleApplies(birthDate, gender)) {
          if (noRounding)
            amount = rule.ApplyRuleWithNoRounding(fee);
          else
            amount = rule.ApplyRule(fee);
        }
      }

      return amount;
    }

    public override void Save() {
    }
  }

  public class FinancialOrganisationRule : AdditionalRule {
    private FinancialOrganisationRules _financialOrganisationRules;

    public FinancialOrganisationRule(FinancialOrganisationRules financialOrganisationRules) {
      _financialOrganisationRules = financialOrganisationRules;
    }

    /// <summary>
    /// Builds a new rule attached to a new, empty collection rather than to the source's
    /// collection, and copies the gender, scale, adjustment, age range, business rule, fee, percent
    /// and rounding settings.
    /// </summary>
    public FinancialOrganisationRule Copy(FinancialOrganisationRule finOrgRule) {
      FinancialOrganisationRule rule = new FinancialOrganisationRule(new FinancialOrganisationRules());
      rule.GenderRule = finOrgRule.GenderRule;
      rule.Scale = finOrgRule.Scale;
      rule.Scaler = finOrgRule.Scaler;
      rule.Adjust = finOrgRule.Adjust;
      rule.Age = finOrgRule.Age;
      rule.AgeEnd = finOrgRule.AgeEnd;
      rule.AgeStart = finOrgRule.AgeStart;
      rule.BusRule = finOrgRule.BusRule;
      rule.Fee = finOrgRule.Fee;
      rule.Percent = finOrgRule.Percent;
      rule.Round = finOrgRule.Round;
      rule.RoundTo = finOrgRule.RoundTo;
      return rule;
    }
  }

  public class FinancialOrganisationRules {
    private List<FinancialOrganisationRule> _list;

    public List<FinancialOrganisationRule> List {
      get {
        return _list;
      }
    }

    public FinancialOrganisationRules() {
      _list = new List<FinancialOrganisationRule>();
    }

    /// <summary>
    /// The returned rule is bound to this collection but is not added to List, so the caller must
    /// add it before HasRules and ApplyRules can see it.
    /// </summary>
    public FinancialOrganisationRule New() {
      FinancialOrganisationRule financialOrganisationRule = new FinancialOrganisationRule(this);
      return financialOrganisationRule;
    }
  }
}
