/*
 * Holds a company contact: company identifiers, an address with GPS coordinates, a region object
 * that loads on first use, and a VAT number check record, all on top of the shared Contact base.
 * Factory methods either build the object in place on the server or go through DataPortal. Both
 * routes end in Create or Fetch, which load the region and VAT records only after the contact's
 * key and country are known. Changes to country or postal code are pushed into the region, and a
 * city the region reports may overwrite City; SetRegionAsync does the same push itself with that
 * automatic path switched off. SaveToHistory and IsReadOnly are copied into the VAT record
 * whenever it is loaded. Update saves the contact first, then hands the returned key to the region
 * and VAT records before saving them, and DataPortalUpdate wraps all of it in one transaction
 * scope.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using BRATEREX.Library.Properties;
using VELVITO.Library.Core;

namespace VELVITO.Library.Core
{
  /// <summary>
  /// Представляет компонент "Компания" общей иерархии контактов предприятия
  /// </summary>

  #region Описание серверных взаимодействий с данными 

  #region pContactCompany_S

  #region Описание

  /*

   EXEC [dbo].[pContactCompany_S]
	  @IDContact = 1 -- int	- Код контакта       **=**

   Таблицы:

   Contact - справочник контактов

   Колонки:

   Код  - IDContact - индексированное поле
   Версия - Version  
   Состояние - IDState
   Код вида объекта  - IDObjectType
   Наименование объекта  - Name
   Код компании - IDContactCompany
   Версия компании - VersionCompany
   Альтернативное наименование - AltName
   Идентификационный номер - NumID
   Налоговый номер - NumTax
   Регистрационный номер - NumReg
   Идентификационный номер для НДС - NumVATSK
   Улица - Street
   Город - City
   Почтовый индекс - Zip
   GPS широта - GPSLat
   GPS долгота - GPSLng
   Код региона - IDRegion
   Актуально с - ValidFrom
   Актуально по - ValidTill
   Код организационно-правовой формы - IDLegalForm
   Заметка - Note
   Отрасль - LineOfBusiness
   Код страны - IDCountry
   Номер - HouseNum
   Район - District

  */

  #endregion

  #endregion

  #endregion

  [Serializable]
  public class ContactCompany : Contact
  {

    #region Properties

    // Код компании
    protected static readonly IPropertyInfo<int> IDContactCompanyProperty = RegisterProperty<int>(p => ((ContactCompany)p).IDContactCompany, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    /// <summary>
    /// Has no setter and is registered with Insert(false) and Update(false) metadata. Its value
    /// comes from LoadProperty: a counter-based number in Create, and the key read back from the
    /// stored procedure map in Update.
    /// </summary>
    public int IDContactCompany
    { get { return ReadProperty(IDContactCompanyProperty); } }


    // Альтернативное наименование
    static readonly IPropertyInfo<string> AltNameProperty = RegisterProperty<string>(p => ((ContactCompany)p).AltName, Resources.ContactCompany_AltName, new LogHistory("CONTACT.ALTNAME"));
    /// <summary>
    /// Its history key uses the CONTACT prefix, as do the address fields. NumID, NumTax, NumReg,
    /// NumVATSK, IDLegalForm, Note and LineOfBusiness use CONTACTCOMPANY instead.
    /// </summary>
    public string AltName
    {
      get { return ReadProperty(AltNameProperty); }
      set { SetProperty(AltNameProperty, value); }
    }


    // Идентификационный номер
    protected static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => ((ContactCompany)p).NumID, Resources.ContactCompany_NumID, new LogHistory("CONTACTCOMPANY.NUMID"));
    /// <summary>
    /// AddBusinessRules limits it to 50 characters; NumIDFormat holds a country-specific pattern
    /// check for it.
    /// </summary>
    public string NumID
    {
      get { return ReadProperty(NumIDProperty); }
      set { SetProperty(NumIDProperty, value); }
    }


    // Налоговый номер
    protected static readonly IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => ((ContactCompany)p).NumTax, Resources.ContactCompany_NumTax, new LogHistory("CONTACTCOMPANY.NUMTAX"));
    public string NumTax
    {
      get { return ReadProperty(NumTaxProperty); }
      set { SetProperty(NumTaxProperty, value); }
    }


    // Регистрационный номер
    static readonly IPropertyInfo<string> NumRegProperty = RegisterProperty<string>(p => ((ContactCompany)p).NumReg, Resources.ContactCompany_NumReg, new LogHistory("CONTACTCOMPANY.NUMREG"));
    public string NumReg
    {
      get { return ReadProperty(NumRegProperty); }
      set { SetProperty(NumRegProperty, value); }
    }


    // Идентификационный номер для НДС
    static readonly IPropertyInfo<string> NumVATSKProperty = RegisterProperty<string>(p => ((ContactCompany)p).NumVATSK, Resources.ContactCompany_NumVATSK, new LogHistory("CONTACTCOMPANY.NUMVATSK"));
    /// <summary>
    /// Besides direct edits, VATNumVerify overwrites this with the verified VAT number, or with an
    /// empty string when the VAT record is not marked verified.
    /// </summary>
    public string NumVATSK
    {
      get { return ReadProperty(NumVATSKProperty); }
      set { SetProperty(NumVATSKProperty, value); }
    }


    // Улица
    protected static readonly IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => ((ContactCompany)p).Street, Resources.ContactCompany_Street, new LogHistory("CONTACT.STREET"));
    /// <summary>
    /// Along with its own change, the setter raises a notice for GoogleMapsAddress so anything
    /// bound to that name refreshes. City, Zip and IDCountry do the same; HouseNum and District do
    /// not.
    /// </summary>
    public string Street
    {
      get { return ReadProperty(StreetProperty); }
      set
      {
        SetProperty(StreetProperty, value);
        OnPropertyChanged("GoogleMapsAddress");
      }
    }


    // Город
    protected static readonly IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => ((ContactCompany)p).City, Resources.ContactCompany_City, new LogHistory("CONTACT.CITY"));
    public string City
    {
      get { return ReadProperty(CityProperty); }
      set
      {
        SetProperty(CityProperty, value);
        OnPropertyChanged("GoogleMapsAddress");
      }
    }


    // Почтовый индекс
    protected static readonly IPropertyInfo<string> ZipProperty = RegisterProperty<string>(p => ((ContactCompany)p).Zip, Resources.ContactCompany_Zip, new LogHistory("CONTACT.ZIP"));
    /// <summary>
    /// A change here also reaches OnPropertyChanged, which copies the new code into ContactRegion.
    /// AddBusinessRules limits it to 50 characters, and ZipFormat checks its pattern for Czech and
    /// Slovak addresses.
    /// </summary>
    public string Zip
    {
      get { return ReadProperty(ZipProperty); }
      set
      {
        SetProperty(ZipProperty, value);
        OnPropertyChanged("GoogleMapsAddress");
      }
    }


    // GPS широта
    static readonly IPropertyInfo<string> GPSLatProperty = RegisterProperty<string>(p => ((ContactCompany)p).GPSLat, Resources.ContactAddressPost_GPSLat, new PropertyMetadata.Fetch { Converter = DecimalDegreeStringConverter.Instance }, new PropertyMetadata.Insert { Converter = DecimalDegreeStringConverter.Instance }, new PropertyMetadata.Update { Converter = DecimalDegreeStringConverter.Instance }, new LogHistory("CONTACT.GPSLAT"));
    /// <summary>
    /// Held as text in the object. DecimalDegreeStringConverter is attached to the fetch, insert
    /// and update metadata, so each of those data operations passes the value through it. The
    /// setter notifies GoogleMapsLatitudeDegree rather than GoogleMapsAddress.
    /// </summary>
    public string GPSLat
    {
      get { return ReadProperty(GPSLatProperty); }
      set
      {
        SetProperty(GPSLatProperty, value);
        OnPropertyChanged("GoogleMapsLatitudeDegree");
      }
    }


    // GPS долгота
    static readonly IPropertyInfo<string> GPSLngProperty = RegisterProperty<string>(p => ((ContactCompany)p).GPSLng, Resources.ContactAddressPost_GPSLng, new PropertyMetadata.Fetch { Converter = DecimalDegreeStringConverter.Instance }, new PropertyMetadata.Insert { Converter = DecimalDegreeStringConverter.Instance }, new PropertyMetadata.Update { Converter = DecimalDegreeStringConverter.Instance }, new LogHistory("CONTACT.GPSLNG"));
    /// <summary>
    /// Handled like GPSLat but notifies GoogleMapsLongitudeDegree. Validation puts the 50-character
    /// length check at priority 0 and DecimalDegreeStringFormat at priority 1.
    /// </summary>
    public string GPSLng
    {
      get { return ReadProperty(GPSLngProperty); }
      set
      {
        SetProperty(GPSLngProperty, value);
        OnPropertyChanged("GoogleMapsLongitudeDegree");
      }
    }

    // Код страны
    protected static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => ((ContactCompany)p).IDCountry, Resources.ContactCompany_IDCountry, new LogHistory("CONTACT.IDCOUNTRY"));
    /// <summary>
    /// int.MinValue marks a missing country: Create replaces it with CzechRepublic and
    /// CanVATNumVerify refuses it. The value also chooses which patterns the format rules apply and
    /// the country the VAT record is created for.
    /// </summary>
    public int IDCountry
    {
      get { return ReadProperty(IDCountryProperty); }
      set
      {
        SetProperty(IDCountryProperty, value);
        OnPropertyChanged("GoogleMapsAddress");
      }
    }

    // Актуально с
    static readonly IPropertyInfo<DateTime> ValidFromProperty = RegisterProperty<DateTime>(p => ((ContactCompany)p).ValidFrom, Resources.ContactCompany_ValidFrom, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    /// <summary>
    /// Has no setter and is kept out of insert and update by its metadata. Update loads it from the
    /// ValidFrom map entry, which is sent as null, after an insert or a history save.
    /// </summary>
    public DateTime ValidFrom
    { get { return ReadProperty(ValidFromProperty); } }


    // Актуально по
    static readonly IPropertyInfo<DateTime> ValidTillProperty = RegisterProperty<DateTime>(p => ((ContactCompany)p).ValidTill, Resources.ContactCompany_ValidTill, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public DateTime ValidTill
    { get { return ReadProperty(ValidTillProperty); } }


    // Код организационно-правовой формы
    static readonly IPropertyInfo<int> IDLegalFormProperty = RegisterProperty<int>(p => ((ContactCompany)p).IDLegalForm, Resources.ContactCompany_IDLegalForm, new LogHistory("CONTACTCOMPANY.IDLEGALFORM"));
    /// <summary>
    /// Create sets it to 1 for every new object.
    /// </summary>
    public int IDLegalForm
    {
      get { return ReadProperty(IDLegalFormProperty); }
      set { SetProperty(IDLegalFormProperty, value); }
    }


    // Регион
    static readonly IPropertyInfo<ContactRegion> ContactRegionProperty = RegisterProperty<ContactRegion>(p => ((ContactCompany)p).ContactRegion);
    /// <summary>
    /// When no value is held yet, the getter loads the region with ContactRegion.Get for the
    /// current IDContact; Create and Fetch load it up front instead. Because reading this getter
    /// can trigger a load, SetRegionAsync tests FieldHasValue on the property and does not read it.
    /// </summary>
    public ContactRegion ContactRegion
    {
      get
      {
        if (!FieldManager.FieldHasValue(ContactRegionProperty))
        {
          LoadProperty(ContactRegionProperty, ContactRegion.Get(IDContact));
        }
        return ReadProperty(ContactRegionProperty);
      }
    }


    // Заметка
    static readonly IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => ((ContactCompany)p).Note, Resources.ContactCompany_Note, new LogHistory("CONTACTCOMPANY.NOTE"));
    public string Note
    {
      get { return ReadProperty(NoteProperty); }
      set { SetProperty(NoteProperty, value); }
    }


    // Отрасль
    static readonly IPropertyInfo<string> LineOfBusinessProperty = RegisterProperty<string>(p => ((ContactCompany)p).LineOfBusiness, Resources.ContactCompany_LineOfBusiness, new LogHistory("CONTACTCOMPANY.LINEOFBUSINESS"));
    public string LineOfBusiness
    {
      get { return ReadProperty(LineOfBusinessProperty); }
      set { SetProperty(LineOfBusinessProperty, value); }
    }


    // Сохранить в историю
    private static readonly IPropertyInfo<bool> SaveToHistoryProperty = RegisterProperty<bool>(p => ((ContactCompany)p).SaveToHistory);
    /// <summary>
    /// Информирует об использовании системы истории при изменении диапазона актуальности записи,
    /// который указывает на принадлежность набора данных определенному моменту изменения
    /// </summary>
    /// <remarks>
    /// Значение <b>true</b> – информирует о необходимости использования системы истории, 
    /// а <b>false</b> - в противном случае
    /// </remarks>
    public bool SaveToHistory
    {
      get { return ReadProperty(SaveToHistoryProperty); }
      set
      {
        SetProperty(SaveToHistoryProperty, value);
        // The value is copied into the VAT record only when that record is already loaded. Create
        // and Fetch therefore assign SaveToHistory after loading VATNumData; assigning it earlier
        // would leave the VAT record's flag untouched.
        if (FieldManager.FieldHasValue(VATNumDataProperty))
        {
          VATNumData.SaveToHistory = SaveToHistory;
        }
      }
    }


    // Номер
    protected static readonly IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => ((ContactCompany)p).HouseNum, Resources.ContactCompany_HouseNum, new LogHistory("CONTACT.HOUSENUM"));
    public string HouseNum
    {
      get { return ReadProperty(HouseNumProperty); }
      set { SetProperty(HouseNumProperty, value); }
    }


    // Район
    protected static readonly IPropertyInfo<string> DistrictProperty = RegisterProperty<string>(p => ((ContactCompany)p).District, Resources.ContactCompany_District, new LogHistory("CONTACT.DISTRICT"));
    public string District
    {
      get { return ReadProperty(DistrictProperty); }
      set { SetProperty(DistrictProperty, value); }
    }


    // Флаг - Налоговый номер проверен по стране отличной от Словакии
    public virtual bool IsNumTaxVerifiedInternal { get { return false; } }


    // Данные проверки VAT номера для НДС
    protected static readonly IPropertyInfo<ContactVATNumCountry> VATNumDataProperty = RegisterProperty<ContactVATNumCountry>(p => ((ContactCompany)p).VATNumData);
    /// <summary>
    /// Read-only here. It is set by LoadProperty in Create for the current country and in Fetch by
    /// contact and country. Objects built from a DataMap never load it, so the FieldHasValue checks
    /// in Update, IsReadOnly and SaveToHistory skip it for them.
    /// </summary>
    public ContactVATNumCountry VATNumData
    {
      get { return ReadProperty(VATNumDataProperty); }
    }

    #endregion Properties

    #region Async
    
    /// <summary>
    /// Sets country and postal code while _settingRegion is raised, so OnPropertyChanged does not
    /// also push them into the region. Only when a region is already loaded is it updated
    /// asynchronously here, and a non-empty city it reports then replaces a differing City. A
    /// region that has not been loaded is left alone rather than fetched.
    /// </summary>
    public async Task SetRegionAsync(int idCountry, string zip) 
    {
      // The flag covers both property sets and the awaited region call; the using block disposes
      // the StateBlock even if that call throws.
      using (new StateBlock(() => _settingRegion = true, () => _settingRegion = false))
      {
        IDCountry = idCountry;
        Zip = zip;
        
        if (FieldManager.FieldHasValue(ContactRegionProperty))
        {
          await ContactRegion.SetRegionAsync(idCountry, zip);
          if (!string.IsNullOrEmpty(ContactRegion.City) && City != ContactRegion.City)
          {
            // Writes through SetProperty rather than the City setter, so this change raises no
            // GoogleMapsAddress notice. An empty region city, or one equal to City, leaves City as
            // it is.
            SetProperty(CityProperty, ContactRegion.City);
          }
        }
      }
    }

    #endregion Async

    #region Programmer's defined members
    /// <summary>
    /// Not serialized, so a deserialized copy starts with it false. It is true only while
    /// SetRegionAsync runs.
    /// </summary>
    [NonSerialized]
    private bool _settingRegion;
    /// <summary>
    /// Compares the notified name with the registered names of IDCountry and Zip. For either name,
    /// reading ContactRegion loads the region if needed, and the current country and postal code
    /// are copied into it. A non-empty region city that differs from City then overwrites City;
    /// this step is skipped while SetRegionAsync holds the flag.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);
      if (propertyName == IDCountryProperty.Name || propertyName == ZipProperty.Name)
      {
        if (ContactRegion != null && !_settingRegion)
        {
          ContactRegion.IDCountry = IDCountry;
          ContactRegion.ZIPCode = Zip;
          if (!string.IsNullOrEmpty(ContactRegion.City) && City != ContactRegion.City)
          {
            SetProperty(CityProperty, ContactRegion.City);
          }
        }
      }
    }

    #endregion Programmer's defined members
    
    #region Common methods

    /// <summary>
    /// Setting the flag also sets it on the VAT record when that record is loaded. Fetch sets
    /// IsReadOnly from the criteria after loading VATNumData, so both objects end up with the same
    /// value.
    /// </summary>
    public override bool IsReadOnly
    {
      get { return base.IsReadOnly; }

      set
      {
        base.IsReadOnly = value;

        if (FieldManager.FieldHasValue(VATNumDataProperty))
        {
          VATNumData.IsReadOnly = value;
        }
      }
    }

    /// <summary>
    /// Reads VATNumData directly, so it needs that record loaded. If VATNumData holds a VAT number,
    /// that number is returned. If it is empty, Slovakia gets an empty string and any other
    /// country, an unset one included, gets NumTax. Example: an empty VATNum with IDCountry
    /// CzechRepublic returns NumTax.
    /// </summary>
    public string VATNumForVerify
    {
      get
      {
        if (String.IsNullOrEmpty(VATNumData.VATNum))
          {
          if (this.IDCountry == (int)Country.Slovakia)
          {
            return "";
          }
          else
          {
            return this.NumTax;
          }
        }
        else
          return VATNumData.VATNum;
      }
    }

    /// <summary>
    /// Допускается ли проверка идентификационного номера VAT
    /// </summary>
    /// <returns>Возвращает <i>true</i>, 
    /// если проверка идентификационного номера VAT допускается,
    /// в другом случае - <i>false</i></returns>
    public bool CanVATNumVerify()
    {
      // int.MinValue is the no-country marker, so a read-only object or one without a country
      // cannot be verified.
      return !IsReadOnly && IDCountry != int.MinValue;
    }

    /// <summary>
    /// Получает объект с данными для выполнения проверки идентификационного номера VAT
    /// </summary>
    /// <param name="mode">Режим проверки</param>
    /// <returns>Объект с данными для выполнения проверки</returns>
    public ContactVATNumCountry GetVATNumVerifyData(ContactVATNumCountry.VerifyMode mode)
    {
      // Builds a separate record for the current country and fills it from this contact in the
      // given mode. This method does not assign VATNumData; a result reaches the contact only when
      // the filled record is passed to VATNumVerify.
      var data = ContactVATNumCountry.New(IDCountry);
      data.FillForVerify(this, mode);
      return data;
    }

    /// <summary>
    /// Информирует об успешности проверки идентификационного номера VAT 
    /// по сервису VIES Европейского Союза
    /// </summary>
    /// <param name="contactVATNumCountry">Данные для проверки идентификационного номера VAT</param>
    /// <param name="mode">Режим проверки</param>
    public void VATNumVerify(ContactVATNumCountry contactVATNumCountry, ContactVATNumCountry.VerifyMode mode)
    {
      // User mode copies the outcome through CopyUserVerify and every other mode through Copy.
      // NumVATSK then takes VATNumVerified when the record is verified, and an empty string when
      // it is not.
      if (mode == ContactVATNumCountry.VerifyMode.User)
      {
        VATNumData.CopyUserVerify(contactVATNumCountry);
      }
      else
      {
        VATNumData.Copy(contactVATNumCountry);
      }
      // Flags only the VAT record for history; the contact's own SaveToHistory keeps its value.
      VATNumData.SaveToHistory = true;
      NumVATSK = VATNumData.IsVerified ? VATNumData.VATNumVerified : String.Empty;
    }

    /// <summary>
    /// Not serialized, so a copy that has crossed serialization starts with validation enabled
    /// again. The length wrapper and the format rules test it first; the Name required rule and
    /// DecimalDegreeStringFormat do not.
    /// </summary>
    [NonSerialized]
    protected bool _suppressValidation;
    /// <summary>
    /// Only stores the flag and re-runs no rules, so results already computed stay until the rules
    /// run again.
    /// </summary>
    public void SuppressValidation(bool value)
    {
      _suppressValidation = value;
    }

    #endregion Common methods

    #region Validation Rules

    /// <summary>
    /// The unqualified StringMaxLength below resolves to this class's own static wrapper rather
    /// than the CommonRules method imported by using static, so every length rule honours
    /// _suppressValidation. The Name required rule names CommonRules directly and is not affected
    /// by that flag.
    /// </summary>
    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();

      //Проверка обязательных параметров
      ValidationRules.AddRule(CommonRules.StringRequired, new RuleArgs(Contact.NameProperty));

      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NameProperty, 255));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(AltNameProperty, 255));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumIDProperty, 50));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumTaxProperty, 50));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumRegProperty, 50));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumVATSKProperty, 50));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(StreetProperty, 200));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(CityProperty, 200));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(ZipProperty, 50));
      // Each GPS field gets its length check at priority 0 and its number check at priority 1, so
      // the two rules for the same property sit at different priorities.
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(GPSLatProperty, 50), priority: 0);
      ValidationRules.AddRule(DecimalDegreeStringFormat, new RuleArgs(GPSLatProperty), priority: 1);
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(GPSLngProperty, 50), priority: 0);
      ValidationRules.AddRule(DecimalDegreeStringFormat, new RuleArgs(GPSLngProperty), priority: 1);
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(HouseNumProperty, 50));
      ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(DistrictProperty, 200));

      // ZipFormat depends on IDCountry; the dependent-property link below ties Zip's rules to
      // changes of IDCountry.
      ValidationRules.AddRule(ZipFormat, new RuleArgs(ZipProperty));
      
      ValidationRules.AddDependentProperty(IDCountryProperty, ZipProperty, true);
    }

    /// <summary>
    /// When the target's _suppressValidation is set, this returns Success without checking.
    /// Otherwise it passes the same arguments on to the common rule.
    /// </summary>
    static RuleResult StringMaxLength(object target, RuleArgs e)
    {
      if ((target as ContactCompany)._suppressValidation)
      {
        return RuleResult.Success;
      }
      return CommonRules.StringMaxLength(target, e);
    }

    /// <summary>
    /// Applies the Czech or Slovak identification number pattern to NumID according to IDCountry;
    /// other countries keep the initial Success. A failed match is replaced by a message built from
    /// the common pattern text and the NumID caption.
    /// </summary>
    protected static RuleResult NumIDFormat(object target, RuleArgs e)
    {
      var result = RuleResult.Success;
      var contactCompany = target as ContactCompany;
      if (contactCompany._suppressValidation)
      {
        return RuleResult.Success;
      }

      if (contactCompany.IDCountry == (int)Country.CzechRepublic)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(NumIDProperty, CommonRules.RegExPatterns.CZNumID, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }
      else if (contactCompany.IDCountry == (int)Country.Slovakia)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(NumIDProperty, CommonRules.RegExPatterns.SKNumID, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }

      if (!result.Result)
      {
        return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.RegExMatchRule, Resources.ContactCompany_NumID));
      }

      return result;
    }

    /// <summary>
    /// Built like NumIDFormat but for NumTax, with an extra early Success when
    /// IsNumTaxVerifiedInternal is true. A derived class can switch that on by overriding the
    /// property.
    /// </summary>
    protected static RuleResult NumTaxFormat(object target, RuleArgs e)
    {
      var result = RuleResult.Success;
      var contactCompany = target as ContactCompany;
      if (contactCompany._suppressValidation)
      {
        return RuleResult.Success;
      }
      if (contactCompany.IsNumTaxVerifiedInternal)
      {
        return RuleResult.Success;
      }

      if (contactCompany.IDCountry == (int)Country.CzechRepublic)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(NumTaxProperty, CommonRules.RegExPatterns.CZNumTax, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }
      else if (contactCompany.IDCountry == (int)Country.Slovakia)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(NumTaxProperty, CommonRules.RegExPatterns.SKNumTax, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }

      if (!result.Result)
      {
        return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.RegExMatchRule, Resources.ContactCompany_NumTax));
      }

      return result;
    }

    /// <summary>
    /// Checks the pattern only for Slovakia; every other country passes with the initial Success.
    /// </summary>
    protected static RuleResult NumVATSKFormat(object target, RuleArgs e)
    {
      var result = RuleResult.Success;
      var contactCompany = target as ContactCompany;
      if (contactCompany._suppressValidation)
      {
        return RuleResult.Success;
      }
      if (contactCompany.IDCountry == (int)Country.Slovakia)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(NumVATSKProperty, CommonRules.RegExPatterns.SKNumVATSK, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }

      if (!result.Result)
      {
        return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.RegExMatchRule, Resources.ContactCompany_NumVATSK));
      }

      return result;
    }

    /// <summary>
    /// For Czech and Slovak addresses the code must match the IntCode pattern, with the null-result
    /// option set to Success; other countries pass unchecked. A failed match reports the Zip
    /// caption in the common pattern message.
    /// </summary>
    protected static RuleResult ZipFormat(object target, RuleArgs e)
    {
      var result = RuleResult.Success;
      var contactCompany = target as ContactCompany;
      if (contactCompany._suppressValidation)
      {
        return RuleResult.Success;
      }
      if (contactCompany.IDCountry == (int)Country.CzechRepublic || contactCompany.IDCountry == (int)Country.Slovakia)
      {
        CommonRules.RegExRuleArgs rulerArgs = new CommonRules.RegExRuleArgs(ZipProperty, CommonRules.RegExPatterns.IntCode, CommonRules.RegExRuleArgs.NullResultOptions.Success);
        result = CommonRules.RegExMatch(target, rulerArgs);
      }

      if (!result.Result)
      {
        return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.RegExMatchRule, Resources.ContactCompany_Zip));
      }

      return result;
    }

    /// <summary>
    /// Reads the property named in the rule arguments, so one method serves both GPSLat and GPSLng.
    /// Null or empty passes. Any other text must parse with decimal.TryParse under the current
    /// culture, so whether text such as "48.15" passes depends on that culture's decimal separator.
    /// </summary>
    protected static RuleResult DecimalDegreeStringFormat(object target, RuleArgs e)
    {
      var value = (string)((ContactCompany)target).ReadProperty(e.PropertyInfo);
      if (!string.IsNullOrEmpty(value) && !decimal.TryParse(value, out _))
      {
        return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.RegExMatchRule, e.PropertyFriendlyName));
      }
      return RuleResult.Success;
    }
    #endregion Validation Rules

    #region Factory Methods

    /// <summary>
    /// Возвращает новый экземпляр не инициализированного компонента 
    /// </summary>
    public static ContactCompany Empty()
    {
      // Returns an object that has run neither Create nor Fetch, so no keys, region or VAT record
      // are loaded.
      return new ContactCompany();
    }

    /// <summary>
    /// Создает новый компонент "Компания"
    /// </summary>
    public static ContactCompany New()
    {
      // On the server the object is built and Create runs in this process; on any other execution
      // location the work is handed to DataPortal.Create.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new ContactCompany();
        result.Create();
        return result;
      }
      else
        return DataPortal.Create<ContactCompany>();
    }

    /// <summary>
    /// Асинхронно создает новый компонент "Компания"
    /// </summary>
    public static Task<ContactCompany> NewAsync()
    {
      // The server branch does its work synchronously and wraps the finished object in a completed
      // task; only the DataPortal branch is truly asynchronous.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new ContactCompany();
        result.Create();

        return Task.FromResult(result);
      }
      else
        return DataPortal.CreateAsync<ContactCompany>();
    }

    /// <summary>
    /// Создает новый компонент "Компания"
    /// </summary>
    /// <param name="idCountry">Код страны</param>
    public static ContactCompany New(int idCountry)
    {
      // The country travels inside CreateCriteria. Passing int.MinValue behaves like the
      // parameterless New, because Create then defaults the country to CzechRepublic.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new ContactCompany();
        result.Create(new CreateCriteria(idCountry));
        return result;
      }
      else
        return DataPortal.Create<ContactCompany>(new CreateCriteria(idCountry));
    }

    /// <summary>
    /// Получает существующий компонент "Компания"
    /// </summary>
    /// <param name="idContact">Код контакта</param>
    public static ContactCompany Get(int idContact)
    {
      // Uses the default criteria: not read-only, with owner int.MinValue.
      return Get(new FetchCriteria(idContact));
    }

    /// <summary>
    /// Получает существующий компонент "Компания"
    /// </summary>
    /// <param name="idContact">Код контакта</param>
    /// <param name="isReadOnly">Флаг доступа только для чтения</param>
    /// <param name="idOwner">Код пользователя, который может редактировать данные в режиме многопользовательской работы</param>
    public static ContactCompany Get( int idContact, bool isReadOnly, int idOwner)
    {
      return Get(new FetchCriteria(idContact, isReadOnly, idOwner));
    }

    /// <summary>
    /// Uses the same server or DataPortal split as New; on the server, Fetch(FetchCriteria) runs
    /// directly.
    /// </summary>
    private static ContactCompany Get(FetchCriteria criteria)
    {
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        var result = new ContactCompany();
        result.Fetch(criteria);
        return result;
      }
      else
        return DataPortal.Fetch<ContactCompany>(criteria);
    }

    /// <summary>
    /// Builds the object from an already-read DataMap through the private constructor, which copies
    /// values and marks the object old. No region or VAT record is loaded, so ContactRegion loads
    /// on its first read.
    /// </summary>
    internal static ContactCompany Get(DataMap map)
    {
      return new ContactCompany(map);
    }

    /// <summary>
    /// Асинхронно получает существующий компонент "Компания"
    /// </summary>
    /// <param name="idContact">Код контакта</param>
    public static Task<ContactCompany> GetAsync(int idContact)
    {
       // Unlike the synchronous Get, this always goes through DataPortal, whatever the execution
       // location.
       return DataPortal.FetchAsync<ContactCompany>(new FetchCriteria(idContact));
    }

    /// <summary>
    /// Асинхронно получает существующий компонент "Компания"
    /// </summary>
    /// <param name="completed">Делегат, указывающий на обработчик события выполнения асинхронной операции</param>
    /// <param name="idContact">Код компонента</param>
    public static void Get(EventHandler<DataPortalResult<ContactCompany>> completed, int idContact)
    {
      // Always goes through DataPortal as well; the result arrives through the completed handler
      // rather than a return value.
      DataPortal.BeginFetch<ContactCompany>(new FetchCriteria(idContact), completed);

    }
    #endregion Factory Methods

    #region Constructors

    protected ContactCompany() { /* require use of factory method */ }

    private ContactCompany(DataMap map)
    {
      Fetch(map);
    }

    protected ContactCompany(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    { }

    #endregion Constructors

    #region Default new Code
    /// <summary>
    /// Shared by every new ContactCompany in the process, and Create decrements it before use. The
    /// first object gets 2147483646, the next 2147483645, and so on. These numbers remain until
    /// Update loads the keys read back from the stored procedure.
    /// </summary>
    static int _lastNewIDContactCompany = Int32.MaxValue;

    /// <summary>
    /// Serverside code for created new object
    /// </summary>
    protected virtual void Create()
    {
      // IDContact is assigned first because ContactRegion.New below is keyed by it;
      // IDContactCompany draws from this class's own counter.
      LoadProperty(IDContactProperty, --Contact._lastNewIDContact);
      LoadProperty(IDContactCompanyProperty, --_lastNewIDContactCompany); // Could be overriden
      LoadProperty(IDObjectTypeProperty, ObjectType.CompanyContact);

      LoadProperty(IDStateProperty, (int)ContactStates.Registered);
      LoadProperty(IDLegalFormProperty, 1);

      // A country already loaded by Create(CreateCriteria) is kept; only the int.MinValue marker
      // is replaced by CzechRepublic. The country must be settled here, before the VAT record
      // below is created for it.
      if (ReadProperty(IDCountryProperty) == int.MinValue)
      {
        LoadProperty(IDCountryProperty, (int)Country.CzechRepublic);
      }

      LoadProperty(IDStateProperty, (int)ContactStates.Registered);

      LoadProperty(ContactRegionProperty, ContactRegion.New(IDContact));

      // Loaded before SaveToHistory is assigned, so the false value also reaches the VAT record
      // through the SaveToHistory setter.
      LoadProperty(VATNumDataProperty, ContactVATNumCountry.New(IDCountry));
      // Dont use history when create new object
      SaveToHistory = false;

      // Runs the registered rules once on the default values, so a new object starts with its
      // broken rules already known.
      ValidationRules.CheckRules();
    }


    /// <summary>
    /// Null criteria, which DataPortalCreate passes when it receives no CreateCriteria, fall
    /// through to plain Create and its CzechRepublic default. So does a criteria object whose
    /// country is int.MinValue.
    /// </summary>
    protected void Create(CreateCriteria criteria)
    {
      if (criteria != null)
      {
        if (criteria.IDCountry != int.MinValue)
        {
          LoadProperty(IDCountryProperty, criteria.IDCountry);
        }
      }
      Create();
    }

    #endregion Default new Code

    #region Fetching data

    #region Criteria

    /// <summary>
    /// Criteria for loading one contact. Fetch uses IDContact for the query and applies IsReadOnly
    /// to the loaded object; IDOwner is carried along with them.
    /// </summary>
    [Serializable]
    protected sealed class FetchCriteria : CriteriaBase<FetchCriteria>
    {
      private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
      private static readonly IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
      private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

      public bool IsReadOnly
      {
        get { return ReadProperty(IsReadOnlyProperty); }
        internal set { LoadProperty(IsReadOnlyProperty, value); }
      }

      public int IDContact
      {
        get { return ReadProperty(IDContactProperty); }
        internal set { LoadProperty(IDContactProperty, value); }
      }

      public int IDOwner
      {
        get { return ReadProperty(IDOwnerProperty); }
        private set { LoadProperty(IDOwnerProperty, value); }
      }

      /// <summary>
      /// Delegates with IsReadOnly false and IDOwner int.MinValue.
      /// </summary>
      public FetchCriteria(int idContact) : this(idContact, false, int.MinValue)
      {
      }

      public FetchCriteria(int idContact, bool isReadOnly, int idOwner)
      {
        IDContact = idContact;
        IsReadOnly = isReadOnly;
        IDOwner = idOwner;
      }

      private FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    #endregion Criteria

    /// <summary>
    /// Serverside DataPortal operation for retrieving business
    /// </summary>
    protected virtual void Fetch(FetchCriteria criteria)
    {
      // Queries pContactCompany_S with the single IDContact parameter through the base Fetch. The
      // region and VAT record are loaded afterwards because they read IDContact and IDCountry once
      // the base Fetch has run.
      var map = new DataMap(1)
      {
        { "IDContact", criteria.IDContact }
      };
      base.Fetch("pContactCompany_S", map);

      LoadProperty(ContactRegionProperty, ContactRegion.Get(IDContact));

      LoadProperty(VATNumDataProperty, ContactVATNumCountry.Get(IDContact, IDCountry));

      // SaveToHistory and IsReadOnly are set after VATNumData is loaded so both values reach it
      // too. MarkOld comes last, after all loading.
      SaveToHistory = false;
      IsReadOnly = criteria.IsReadOnly;

      MarkOld();
    }

    /// <summary>
    /// Called from the DataMap constructor; copies the values and marks the object old without
    /// loading any related record.
    /// </summary>
    private void Fetch(DataMap map)
    {
      FetchValues(map);
      MarkOld();
    }

    #endregion Fetching data

    #region Updating data

    /// <summary>
    /// Serverside code for updating data
    /// </summary>
    public override void Update()
    {
      // A clean object returns before any database call, and in that case the region and VAT
      // record are not saved either.
      if (!IsDirty)
      {
        return;
      }

      // Eight entries: the current user, the base name, state and object type, and four typed
      // entries. A new object sends int.MinValue instead of its counter-based keys, and ValidFrom
      // is sent as null. After the call, IDContact, IDContactCompany, ValidFrom and Version are
      // read back from this same map.
      var map = new DataMap(8)
      {
        { "IDUser", ApplicationContext.User.Identity.IDUser },
        { "Name", Name },
        { "IDState", IDState },
        { "IDObjectType", IDObjectType },
        { ("Version", typeof(int)), Version },
        { ("IDContact", typeof(int)), IsNew ? int.MinValue : IDContact },
        { ("IDContactCompany", typeof(int)), IsNew ? int.MinValue : IDContactCompany },
        { ("ValidFrom", typeof(DateTime)), null }
      };

      base.Update<ContactCompany>("pContactCompany_IU", map);

      // Keys and ValidFrom are reloaded after an insert and after a history save; the casts
      // require the map to hold an int and a DateTime at that point. An ordinary edit keeps its
      // existing keys.
      if (IsNew || SaveToHistory)
      {
        LoadProperty(IDContactProperty, (int)map["IDContact"]);
        LoadProperty(IDContactCompanyProperty, (int)map["IDContactCompany"]);
        LoadProperty(ValidFromProperty, (DateTime)map["ValidFrom"]);

        if (FieldManager.FieldHasValue(VATNumDataProperty))
        {
          // The VAT record receives the contact key here, before its own Update further down.
          VATNumData.IDContact = IDContact;
        }
      }

      // Version is taken only when the map holds an int, so any other value leaves the current
      // version unchanged.
      if (map["Version"] is int)
      {
        LoadProperty(VersionProperty, (int)map["Version"]);
      }

      // Reading ContactRegion loads it if needed. Its key is aligned with the contact before
      // saving, which matters for a new contact whose region was created with the counter-based
      // IDContact.
      if (!ContactRegion.IDContact.Equals(IDContact))
      {
        ContactRegion.IDContact = IDContact;
      }
      ContactRegion.Update();

      // On every update that passes the IsDirty check the region is saved, whereas the VAT record
      // is saved only when it was loaded.
      if (FieldManager.FieldHasValue(VATNumDataProperty))
      {
        VATNumData.Update();
      }

      MarkOld();
    }

    /// <summary>
    /// Throws for a saved object with unsaved changes; a new or unchanged object returns without
    /// doing anything.
    /// </summary>
    internal void DeleteSelf()
    {
      if (IsDirty && !IsNew)
      {
        // Удаление не предусмотрено
        throw new NotImplementedException();
      }
    }

    #endregion Updating data

    #region Data Portal

    protected override void DataPortalCreate(object criteria)
    {
      // Criteria of any other type, or none, become null here, and Create then falls back to its
      // defaults.
      Create(criteria as CreateCriteria);
    }

    protected override void DataPortalFetch(object criteria)
    {
      // The cast throws if criteria of any other type arrive.
      Fetch((FetchCriteria)criteria);
    }

    protected override void DataPortalUpdate()
    {
      // Update, including the region and VAT record saves, runs inside one transaction scope;
      // Complete is reached only when Update returns without throwing.
      using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        Update();
        ctx.Complete();
      }
    }

    protected override void DataPortalDeleteSelf()
    {
      // Uses the same scope for DeleteSelf, which here either returns or throws for a changed
      // saved object.
      using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        DeleteSelf();
        ctx.Complete();
      }
    }

    #endregion Data Portal

    /// <summary>
    /// Carries the requested country from New(int) to Create(CreateCriteria); the setter is
    /// private, so the value is fixed when the criteria object is constructed.
    /// </summary>
    [Serializable]
    protected sealed class CreateCriteria : CriteriaBase<CreateCriteria>
    {
      private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
      public int IDCountry
      {
        get { return ReadProperty(IDCountryProperty); }
        private set { LoadProperty(IDCountryProperty, value); }
      }

      public CreateCriteria(int idCountry)
      {
        IDCountry = idCountry;
      }

      private CreateCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

  }
}
