/*
 * Binds the web controls inside a templated panel to and from a data object, which can be a
 * DataRow, any IDictionary, or a plain object read through its property descriptors. At init the
 * ContentTemplate is instantiated into one container control, the only child the panel's locked
 * collection accepts, and rendering wraps that child in a div. Controls whose IDs match
 * ControlValueObject.regEx are gathered once into a cached list, and each pairs a data field name
 * with tag bits. LoadData pushes field values into those controls and SaveData pulls them back
 * out, both filtered by a dataTag mask and by ExtenTag bits. Static helpers do the same for any
 * control tree or for posted name-value pairs, and reading an unset DataContainer raises Initial
 * so a handler can supply one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Data;
using System.Security.Permissions;
using System.Web;
using System.Reflection;
using System.Security;
using WebHelper.Web.UI.Design;

namespace WebHelper.Web.UI
{
    #region BindingPanel
    /// <summary>
    /// Represents a binding panel and allows you to syncronize data-object with webcontrol on it.
    /// </summary>
    [
    DesignerAttribute(typeof(WebHelper.Web.UI.Design.BindingPanelDesigner)),
    PersistChildrenAttribute(false),
    ParseChildrenAttribute(true),
    AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)
    ]
    public class BindingPanel : Control
    {
        /// <summary>
        /// Key under which Initial handlers are stored in the control's own Events list; one shared
        /// static object is enough because each control has its own list.
        /// </summary>
        private static readonly object InitialEventKey = new object();

        private ITemplate _contentTemplate;
        /// <summary>
        /// The single child the template is instantiated into; while it is null the template can
        /// still be replaced at runtime.
        /// </summary>
        private Control _contentTemplateContainer;
        /// <summary>
        /// Set after the first RenderChildren, so a second render of the same instance writes
        /// nothing.
        /// </summary>
        private bool _rendered;
       
        #region instance fileds
        /// <summary>
        /// store the data object to be related with BindingPanel
        /// </summary>
        private object dataContainer;
        /// <summary>
        /// cached control-value-objects from ContentTemplate
        /// </summary>
        private List<ControlValueObject> cvObjects;
        #endregion

        #region Template Properties
        /// <summary>
        /// PersistenceMode.InnerProperty together with ParseChildren(true) on the class makes the
        /// markup inside the panel's tag parse into this property.
        /// </summary>
        [
        BrowsableAttribute(false),
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateInstance(TemplateInstance.Single)
        ]
        public ITemplate ContentTemplate
        {
            get
            {
                return _contentTemplate;
            }
            set
            {
                // At runtime the template is accepted only before the container exists, that is
                // before OnInit or any read of ContentTemplateContainer; after that, setting it
                // throws.
                if (!DesignMode)
                {
                    if (_contentTemplateContainer != null)
                    {
                        throw new InvalidOperationException("Can not Set Content Template.");
                    }
                    _contentTemplate = value;
                }
                else
                {
                    // In the designer each assignment rebuilds the container at once, so the
                    // design surface shows the new template.
                    _contentTemplate = value;
                    CreateContents(true);
                }
            }
        }
        /// <summary>
        /// Sealed so the collection is always the SingleChildControlCollection returned by
        /// CreateControlCollection, which ChildControls casts to.
        /// </summary>
        public sealed override ControlCollection Controls
        {
            get { return base.Controls; }
        }
        [BrowsableAttribute(false)]
        public Control ContentTemplateContainer
        {
            get
            {
                // Reading this before OnInit creates and adds an empty container; OnInit then
                // finds a container already present and throws if a template was set.
                if (_contentTemplateContainer == null)
                {
                    _contentTemplateContainer = CreateContentTemplateContainer();
                    AddContentTemplateContainer();
                }
                return _contentTemplateContainer;
            }
        }
        private SingleChildControlCollection ChildControls
        {
            get
            {
                // Never null here, because CreateControlCollection is sealed and always returns
                // this type.
                return Controls as SingleChildControlCollection;
            }
        }
        /// <summary>
        /// Override to use a different container type; whatever is returned becomes the panel's
        /// only child.
        /// </summary>
        protected virtual Control CreateContentTemplateContainer()
        {
            return new Control();
        }
        private void AddContentTemplateContainer()
        {
            ChildControls.AddSingleChild(_contentTemplateContainer);
        }
        /// <summary>
        /// With recreate true the old container is discarded and rebuilt; with false a container is
        /// built only if none exists yet.
        /// </summary>
        private void CreateContents(bool recreate)
        {
            if (recreate)
            {
                // Going through the property may first create and add an empty container when none
                // exists; ClearInternal then removes whichever container is in the collection.
                ContentTemplateContainer.Controls.Clear();
                _contentTemplateContainer = null;
                ChildControls.ClearInternal();
            }
            if (_contentTemplateContainer == null)
            {
                _contentTemplateContainer = CreateContentTemplateContainer();
                if (_contentTemplate != null)
                {
                    _contentTemplate.InstantiateIn(_contentTemplateContainer);
                }
                AddContentTemplateContainer();
            }
            else
            {
                // A container created earlier without the template cannot take it later, so a
                // non-null template at this point is treated as an error instead of being ignored.
                if(ContentTemplate != null)
                {
                    throw new InvalidOperationException("Can not Have Template After Container Created");
                }
            }
        }
        protected sealed override ControlCollection CreateControlCollection()
        {
            return new SingleChildControlCollection(this);
        }
        #region Design Helper
        /// <summary>
        /// Backing stores for CssClass and Style, written as attributes on the rendered div.
        /// </summary>
        private string _cssClass;
        private string _style;
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the data container which is related with BindingPanel.
        /// </summary>
        [BrowsableAttribute(false)]
        public object DataContainer
        {
            get
            {
                // Raises Initial on every read while the value stays null, so a handler is
                // expected to assign DataContainer; with no handler the getter simply returns
                // null.
                if (dataContainer == null) OnInitial(EventArgs.Empty);
                return dataContainer;
            }
            set { dataContainer = value; }
        }
        /// <summary>
        /// Gets parsed control-value-objects from privatemember ContentTemplate
        /// </summary>
        private List<ControlValueObject> CVObjects
        {
            get
            {
                // Built once from the container's controls and then reused; controls added to the
                // tree after the first use are not seen until CVObjects is reassigned.
                if (cvObjects == null)
                {
                    cvObjects = new List<ControlValueObject>();
                    RecursiveSearchControlValueObject(ContentTemplateContainer, cvObjects);
                }
                return cvObjects;
            }
            set
            {
                cvObjects = value;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Recursive search control whose attribute is legal.
        /// </summary>
        /// <param name="ctlParent">The parent control.</param>
        /// <param name="cvObjects">The contol value objects.</param>
        private static void RecursiveSearchControlValueObject(Control ctlParent, IList<ControlValueObject> cvObjects)
        {
            // Only direct children are examined at each level; recursion goes deeper only below a
            // child whose own ID matched the pattern, so a matching control under a non-matching
            // parent is not collected.
            foreach (Control ctlChild in ctlParent.Controls)
            {
                // IDs without an underscore are skipped before the regular expression is run.
                if (ctlChild.ID == null || ctlChild.ID.IndexOf("_") < 0) continue;
                Match m = ControlValueObject.regEx.Match(ctlChild.ID);
                if (m.Success)
                {
                    // A matching control that is not a WebControl is not added, but its children
                    // are still searched.
                    WebControl wc = ctlChild as WebControl;
                    if (wc != null)
                    {
                        // The PROP group becomes the data field name and the TAG group is the tag
                        // text handed to ControlValueObject.
                        cvObjects.Add(new ControlValueObject(m.Groups["PROP"].Value, m.Groups["TAG"].Value, wc));
                    }
                    if (ctlChild.Controls.Count > 0) RecursiveSearchControlValueObject(ctlChild, cvObjects);
                }
            }
        }
        /// <summary>
        /// Loads the data from object with the control-values.
        /// </summary>
        /// <param name="cvos">The control-value-objects.</param>
        /// <param name="obj">The object will be synchronized.</param>
        /// <param name="dataTag">The data tag.</param>
        public static void LoadData(IList<ControlValueObject> cvos, object obj, int dataTag)
        {
            // Dictionaries are matched by key and everything else by property name through
            // TypeDescriptor, so a DataRow passed here is read through its CLR properties, not its
            // columns.
            if (obj is IDictionary)
            {
                IDictionary ht = (IDictionary)obj;
                foreach (ControlValueObject cvo in cvos)
                {
                    // With dataTag above zero a control is used only if its DataTag shares a bit
                    // with it: dataTag 2 keeps DataTag 3 (3 & 2 = 2) and drops DataTag 1 (1 & 2 =
                    // 0). Zero or negative keeps all. ExtenTag bit 2 keeps a control out of every
                    // load.
                    if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 2) > 0) continue;
                    if (ht.Contains(cvo.DataField))
                    {
                        // A null entry is replaced by an empty string in the caller's dictionary
                        // itself, so GetType below has a value to inspect and the control receives
                        // an empty string.
                        if (ht[cvo.DataField] == null) ht[cvo.DataField] = string.Empty;
                        BindUtil.SetControlValue(ht[cvo.DataField], ht[cvo.DataField].GetType(), cvo.UIControl);
                    }
                }
            }
            else
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
                foreach (ControlValueObject cvo in cvos)
                {
                    if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 2) > 0) continue;
                    PropertyDescriptor pd = pdc[cvo.DataField];
                    // Fields with no matching property are skipped.
                    if (pd != null) BindUtil.SetControlValue(pd.GetValue(obj), pd.PropertyType, cvo.UIControl);
                }

            }
        }
        /// <summary>
        /// Loads the data from object with the control in ctlRoot.
        /// </summary>
        /// <param name="ctlRoot">The CTL root.</param>
        /// <param name="obj">The object.</param>
        /// <param name="dataTag">The data tag.</param>
        public static void LoadData(Control ctlRoot, object obj, int dataTag)
        {
            // Null data makes this a no-op; the control tree is scanned again on every call, with
            // no caching.
            if (obj == null) return;
            IList<ControlValueObject> cvos = GetControlValueObjects(ctlRoot);
            if (cvos.Count > 0) LoadData(cvos, obj, dataTag);
        }
        /// <summary>
        /// Gets control-value-objects inpur contorl-hierarchy.
        /// </summary>
        /// <param name="ctlRoot">The control-hierarchy root.</param>
        /// <returns></returns>
        public static IList<ControlValueObject> GetControlValueObjects(Control ctlRoot)
        {
            IList<ControlValueObject> cvos = new List<ControlValueObject>();
            RecursiveSearchControlValueObject(ctlRoot, cvos);
            return cvos;
        }
        /// <summary>
        /// Gets control-value-objects input namevaluecollection.
        /// </summary>
        /// <param name="nv">The NameValueCollection.</param>
        /// <returns></returns>
        public static IDictionary<string, ControlValueObject> GetControlValueObjects(NameValueCollection nv)
        {
            // Dictionary.Add throws ArgumentException when two posted keys yield the same PROP,
            // for example two keys that differ only in their TAG part.
            IDictionary<string, ControlValueObject> cvos = new Dictionary<string, ControlValueObject>();
            foreach (string key in nv.Keys)
            {
                Match m = ControlValueObject.regEx.Match(key);
                if (m.Success)
                {
                    // Built from the posted string, so this object has no UIControl; SaveData
                    // checks for null before reading Enabled.
                    cvos.Add(m.Groups["PROP"].Value, new ControlValueObject(m.Groups["PROP"].Value, m.Groups["TAG"].Value, nv[key]));
                }
            }
            return cvos;
        }
        /// <summary>
        /// Saves data to the specified to object.
        /// </summary>
        /// <param name="toObj">To object.</param>
        /// <param name="oldValues">The old values.</param>
        /// <param name="dataTag">The data tag.</param>
        public static void SaveData(object toObj, NameValueCollection oldValues, int dataTag)
        {
            IDictionary<string, ControlValueObject> cvos = GetControlValueObjects(oldValues);
            if (cvos.Count > 0)
            {
                if (toObj is IDictionary)
                {
                    IDictionary ht = (IDictionary)toObj;
                    foreach (ControlValueObject cvo in cvos.Values)
                    {

                        // ExtenTag bit 4 keeps a field out of every save, and the dataTag mask
                        // filters as in LoadData.
                        if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 4) > 0) continue;
                        // With bit 8 set, a field whose control exists and is disabled is skipped.
                        if ((cvo.ExtenTag & 8) > 0 && cvo.UIControl != null && !cvo.UIControl.Enabled) continue;
                        object obj = cvo.Value;
                        // Null or empty values are written only when bit 8 is set; otherwise an
                        // existing entry keeps its previous value.
                        if ((obj != null && !string.Empty.Equals(obj)) || (cvo.ExtenTag & 8) > 0)
                            ht[cvo.DataField] = obj;
                    }
                }
                else
                {
                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(toObj);
                    foreach (ControlValueObject cvo in cvos.Values)
                    {
                        if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 4) > 0) continue;
                        PropertyDescriptor pd = pdc[cvo.DataField];
                        if (pd != null)
                        {
                            object obj = cvo.Value;
                            // Posted values are converted with BindUtil.ChangeType whenever their
                            // runtime type differs from the property type.
                            if (obj != null && !obj.GetType().Equals(pd.PropertyType))
                                obj = BindUtil.ChangeType(obj, pd.PropertyType);
                            if (obj != null && obj != DBNull.Value)
                                pd.SetValue(toObj, obj);
                            else
                            {
                                // A null or DBNull result resets the property: value types get
                                // what BindUtil.GetNullInternal returns for the type, reference
                                // types get an empty string.
                                if (pd.PropertyType.IsValueType) obj = BindUtil.GetNullInternal(pd.PropertyType);
                                else obj = string.Empty;
                                pd.SetValue(toObj, obj);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Saves to.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oldValues">The old values.</param>
        /// <param name="dataTag">The data tag.</param>
        /// <returns></returns>
        public static T SaveData<T>(NameValueCollection oldValues, int dataTag)
        {
            // A null collection returns default(T) without creating an instance.
            if (oldValues == null) return default(T);
            IDictionary<string, ControlValueObject> cvos = GetControlValueObjects(oldValues);
            // T needs a public parameterless constructor; without one Activator throws
            // MissingMethodException.
            T New = Activator.CreateInstance<T>();
            // The parsed dictionary only decides whether to save; SaveData parses oldValues again
            // itself.
            if (cvos.Count > 0) SaveData(New, oldValues, dataTag);
            return New;
        }
        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Old">The old.</param>
        /// <param name="New">The new.</param>
        /// <returns></returns>
        public static T SaveData<T>(object Old, object New)
        {
            // With no old object the new one is returned as it is.
            if (Old == null) return (T)New;
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(New);
            // Each property of New that reads null takes Old's value. New's descriptors are used
            // on Old, so Old must expose the same properties. Non-nullable value-type properties
            // never read null, so they are never copied.
            foreach (PropertyDescriptor pd in pdc)
            {
                if (pd.GetValue(New) == null)
                {
                    pd.SetValue(New, pd.GetValue(Old));
                }
            }
            return (T)New;
        }
        #endregion

        #region Event Handle
        /// <summary>
        /// Occurs the binding.
        /// </summary>
        public event EventHandler<EventArgs> Initial
        {
            // Handlers live in the control's Events list under InitialEventKey rather than in a
            // delegate field.
            add { Events.AddHandler(InitialEventKey, value); }
            remove { Events.RemoveHandler(InitialEventKey, value); }
        }
        /// <summary>
        /// When the datacontainer is unavailable, we need someone to handle this event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnInitial(EventArgs e)
        {
            // Looked up at raise time, so handlers added or removed up to that moment are
            // honoured.
            EventHandler<EventArgs> handler = Events[InitialEventKey] as EventHandler<EventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Transform Method
        /// <summary>
        /// Transforms the data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oldValues">The old values.</param>
        /// <returns></returns>
        public T TransformData<T>(IDictionary oldValues)
        {
            // Instance wrapper over the static TransformData2; the panel's state is not used.
            return TransformData2<T>(oldValues);
        }
        /// <summary>
        /// Transforms the data2.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oldValues">The old values.</param>
        /// <returns></returns>
        public static T TransformData2<T>(IDictionary oldValues)
        {
            // Starts from a fresh T, so properties with no usable entry keep the defaults set by
            // T's constructor.
            T New = Activator.CreateInstance<T>();
            if (oldValues != null)
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(New);
                foreach (PropertyDescriptor pd in pdc)
                {
                    // Looked up by property name; a missing key reads as null for Hashtable and
                    // for Dictionary's non-generic indexer, and that property is left untouched.
                    object obj = oldValues[pd.Name];
                    // DBNull is excluded before conversion so it never reaches
                    // BindUtil.ChangeType.
                    if (obj != null && obj != DBNull.Value && !obj.GetType().Equals(pd.PropertyType))
                        obj = BindUtil.ChangeType(obj, pd.PropertyType);
                    if (obj != null && obj != DBNull.Value)
                        pd.SetValue(New, obj);
                }
            }
            return New;
        }
        #endregion
        /// <summary>
        /// Disables the controls with tag constraint.
        /// </summary>
        /// <param name="dataTag">The data tag.</param>
        public void SetDisabled(int dataTag)
        {
            // ExtenTag bit 1 keeps a control out of both SetDisabled and ClearData; the dataTag
            // mask filters as elsewhere.
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 1) > 0) continue;
                cvo.UIControl.Enabled = false;
            }
        }
        /// <summary>
        /// Loads data from current dataContainer with tag constraint.
        /// </summary>
        /// <param name="dataTag">The data tag.</param>
        public void LoadData(int dataTag)
        {
            // A Type or DataTable only describes a shape, which CreateInstance can use but which
            // holds no values to load. Each read of DataContainer here can raise Initial again
            // while it is null.
            if (DataContainer is Type || DataContainer is DataTable)
                throw new Exception("DataContainer should be datarow, hashtble or object instance.");
            this.LoadData(DataContainer, dataTag);
        }
        /// <summary>
        /// Loads the data from the specified data-object.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="dataTag">The data tag.</param>
        public void LoadData(object dataContainer, int dataTag)
        {
            if (dataContainer == null) return;
            // The order matters: DataRow is tested before IDictionary, and any other object falls
            // back to its properties.
            if (dataContainer is DataRow)
                BindFromDatarow((DataRow)dataContainer, dataTag);
            else if (dataContainer is IDictionary)
                BindFromDictionary((IDictionary)dataContainer, dataTag);
            else
                BindFromObject(dataContainer, dataTag);
        }

        /// <summary>
        /// Creates new instance of T, then save data of BindingPanel to the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataTag">The data tag.</param>
        /// <returns></returns>
        public T SaveData<T>(int dataTag)
        {
            // Unlike SaveData(int), the target type comes from T instead of from DataContainer.
            T instance = Activator.CreateInstance<T>();
            this.SaveData(instance, dataTag);
            return instance;
        }
        /// <summary>
        /// Creates new instance depending on the current DataContainer, then save data of BindingPanel to the instance.
        /// </summary>
        /// <param name="dataTag">The data tag.</param>
        /// <returns></returns>
        public object SaveData(int dataTag)
        {
            // The new instance mirrors DataContainer's shape, so the same container can describe
            // both loading and saving.
            object instance = CreateInstance();
            this.SaveData(instance, dataTag);
            return instance;
        }
        /// <summary>
        /// Saves the data of BindingPanel into the specified data-object.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="dataTag">The data tag.</param>
        public void SaveData(object dataContainer, int dataTag)
        {
            if (dataContainer == null) return;
            if (dataContainer is DataRow)
                BindToDatarow((DataRow)dataContainer, dataTag);
            else if (dataContainer is IDictionary)
                BindToDictionary((IDictionary)dataContainer, dataTag);
            else
                BindToObject(dataContainer, dataTag);
        }

        /// <summary>
        /// Clears the data.
        /// </summary>
        /// <param name="dataTag">The data tag.</param>
        public void ClearData(int dataTag)
        {
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 1) > 0) continue;
                BindUtil.ClearControlValue(cvo.UIControl);
            }
        }
        /// <summary>
        /// Creates new instance of datacontainer.
        /// </summary>
        /// <returns></returns>
        private object CreateInstance()
        {
            // Examples of the result: a DataTable or DataRow container gives a new row of a copy
            // of that table; a dictionary gives an empty Dictionary<string, object>; a Type gives
            // a new instance of that type; null also gives an empty dictionary.
            object instance = null;
            if (DataContainer != null)
            {
                if (DataContainer is DataTable || DataContainer is DataRow)
                    instance = CreateDataRow();
                else if (DataContainer is IDictionary)
                    instance = CreateDictionary();
                else
                    instance = CreateObject();
            }
            else instance = CreateDictionary();
            return instance;
        }
        /// <summary>
        /// Creates new instance of T.T is datacontainer's type.
        /// </summary>
        /// <returns></returns>
        private object CreateObject()
        {
            Type type = null;
            // A Type stored in DataContainer is itself the type to create; any other object
            // supplies its runtime type.
            if (DataContainer is Type) type = DataContainer as Type;
            else type = DataContainer.GetType();
            // Requires a public parameterless constructor on that type.
            return Activator.CreateInstance(type);
        }
        /// <summary>
        /// Binds object with the control binding-expressions.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void BindFromObject(object obj, int dataTag)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            foreach (ControlValueObject cvo in CVObjects)
            {
                // Same dataTag and ExtenTag bit 2 filtering as the static LoadData.
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 2) > 0) continue;
                PropertyDescriptor pd = pdc[cvo.DataField];
                if (pd != null) BindUtil.SetControlValue(pd.GetValue(obj), pd.PropertyType, cvo.UIControl);
            }
        }
        /// <summary>
        /// Blinds to object.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void BindToObject(object obj, int dataTag)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 4) > 0) continue;
                // With bit 8, disabled controls are left out, so their property keeps its current
                // value.
                if ((cvo.ExtenTag & 8) > 0 && !cvo.UIControl.Enabled) continue;
                PropertyDescriptor pd = pdc[cvo.DataField];
                if (pd != null)
                {
                    // BindUtil reads the control's value as the property type; a null result then
                    // resets the property in the same way as the static SaveData.
                    object value = BindUtil.GetControlValue(pd.PropertyType, cvo.UIControl);
                    if (value == null)
                    {
                        if (pd.PropertyType.IsValueType) value = BindUtil.GetNullInternal(pd.PropertyType);
                        else value = string.Empty;
                        pd.SetValue(obj, value);
                    }
                    else pd.SetValue(obj, value);
                }
            }
        }
        /// <summary>
        /// Creates new instance of dictionary object.
        /// </summary>
        /// <returns></returns>
        private IDictionary CreateDictionary()
        {
            // Keys are the DataField names taken from the control IDs.
            return new Dictionary<string, object>();
        }
        /// <summary>
        /// Binds dictionary with the control binding-expressions.
        /// </summary>
        /// <param name="ht">The dictionary instance.</param>
        private void BindFromDictionary(IDictionary ht, int dataTag)
        {
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 2) > 0) continue;
                if (ht.Contains(cvo.DataField))
                {
                    // As in the static LoadData, a null entry becomes an empty string in the
                    // caller's dictionary before the control is set from it.
                    if (ht[cvo.DataField] == null) ht[cvo.DataField] = string.Empty;
                    BindUtil.SetControlValue(ht[cvo.DataField], ht[cvo.DataField].GetType(), cvo.UIControl);
                }
            }
        }
        /// <summary>
        /// Binds to dictionary.
        /// </summary>
        /// <param name="ht">The dictionary.</param>
        private void BindToDictionary(IDictionary ht, int dataTag)
        {
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 4) > 0) continue;
                if ((cvo.ExtenTag & 8) > 0 && !cvo.UIControl.Enabled) continue;
                // No target type is passed, so the stored value is whatever
                // BindUtil.GetControlValue yields for the control alone.
                object value = BindUtil.GetControlValue(null, cvo.UIControl);
                // A null value removes the key, so an empty control erases a field the dictionary
                // had before; with bit 8 the key is kept with a null value.
                if (value != null || (cvo.ExtenTag & 8) > 0) ht[cvo.DataField] = value;
                else ht.Remove(cvo.DataField);
            }
        }
        /// <summary>
        /// Creates the datarow.
        /// </summary>
        private DataRow CreateDataRow()
        {
            // A row container gives a new row of its table.
            DataTable dataTable = DataContainer as DataTable ?? (DataContainer as DataRow).Table;
            // The clone copies columns and constraints but no rows and belongs to no DataSet, so
            // it can be added to a new one. There EnforceConstraints can be turned off, letting a
            // row whose non-nullable columns are still empty be added.
            DataSet tempDataSet = new DataSet();
            tempDataSet.Tables.Add(dataTable.Clone());
            tempDataSet.Tables[0].TableName = "Table";
            tempDataSet.EnforceConstraints = false;
            DataRow dataRow = tempDataSet.Tables[0].NewRow();
            tempDataSet.Tables[0].Rows.Add(dataRow);
            // AcceptChanges marks the new row Unchanged, so values saved into it later leave it
            // Modified rather than Added.
            dataRow.AcceptChanges();
            return dataRow;
        }
        /// <summary>
        /// Binds from datarow.
        /// </summary>
        /// <param name="dr">The dr.</param>
        private void BindFromDatarow(DataRow dr, int dataTag)
        {
            DataColumnCollection dcc = dr.Table.Columns;
            foreach (ControlValueObject cvo in CVObjects)
            {
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 2) > 0) continue;
                // Values are handed over with the column's declared DataType, so a DBNull cell
                // still arrives with a concrete type.
                if (dcc.Contains(cvo.DataField) && dcc[cvo.DataField] != null)
                    BindUtil.SetControlValue(dr[cvo.DataField], dcc[cvo.DataField].DataType, cvo.UIControl);
            }
        }
        /// <summary>
        /// Binds to datarow.
        /// </summary>
        /// <param name="dr">The dr.</param>
        private void BindToDatarow(DataRow dr, int dataTag)
        {
            DataColumnCollection dcc = dr.Table.Columns;
            foreach (ControlValueObject cvo in CVObjects)
            {
                // Fields without a matching column are skipped, together with the usual dataTag
                // and bit 4 filters.
                if ((dataTag > 0 && (cvo.DataTag & dataTag) < 1) || (cvo.ExtenTag & 4) > 0 || !dcc.Contains(cvo.DataField)) continue;
                if ((cvo.ExtenTag & 8) > 0 && !cvo.UIControl.Enabled) continue;
                object value = BindUtil.GetControlValue(dcc[cvo.DataField].DataType, cvo.UIControl);
                // A null control value is stored as DBNull.Value, the ADO.NET marker for an empty
                // cell.
                dr[cvo.DataField] = value ?? DBNull.Value;
            }
        }

        #region Rendering
        /// <summary>
        /// Gets or sets the css class of the rendered panel.
        /// </summary>
        [DefaultValue("")]
        public virtual string CssClass
        {
            get { return _cssClass; }
            set { _cssClass = value; }
        }
        /// <summary>
        /// Gets or sets the inline style of the rendered panel.
        /// </summary>
        [DefaultValue("")]
        public virtual string Style
        {
            get { return _style; }
            set { _style = value; }
        }
        /// <summary>
        /// Building the container at init means template controls exist before view state and
        /// postback data are applied to them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // In the designer the contents are always rebuilt; at runtime they are built once, and
            // building throws if a container was already created while a template is set.
            CreateContents(DesignMode);
        }
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // Guards against writing the wrapper and children twice when the same instance is
            // rendered again.
            if (_rendered) return;
            // The div carries the panel's ClientID plus the optional class and style, and the
            // children render inside it.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute("class", CssClass);
            if (!string.IsNullOrEmpty(Style)) writer.AddAttribute("style", Style);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            base.RenderChildren(writer);
            writer.RenderEndTag();
            _rendered = true;
        }
        #endregion

        #region SingleChildControlCollection
        /// <summary>
        /// Holds only the template container: public Add, AddAt and Clear always throw, and
        /// removals pass only while ClearInternal runs, so the panel alone decides what this
        /// collection contains.
        /// </summary>
        private sealed class SingleChildControlCollection : ControlCollection
        {
            private bool _allowClear;

            public SingleChildControlCollection(Control owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Internal entry point used by the panel to place its container, bypassing the blocked
            /// Add.
            /// </summary>
            internal void AddSingleChild(Control child)
            {
                base.Add(child);
            }

            // prevent adding any more children
            public override void Add(Control child)
            {
                throw new InvalidOperationException("Can not Modify Control Collection.");
            }

            public override void AddAt(int index, Control child)
            {
                throw new InvalidOperationException("Can not Modify Control Collection.");
            }

            public override void Clear()
            {
                throw new InvalidOperationException("Can not Modify Control Collection.");
            }

            internal void ClearInternal()
            {
                try
                {
                    // The flag lets any Remove or RemoveAt calls made during base.Clear pass; the
                    // finally block resets it even when clearing throws.
                    _allowClear = true;
                    base.Clear();
                }
                finally
                {
                    _allowClear = false;
                }
            }

            public override void Remove(Control value)
            {
                // Outside ClearInternal every removal is refused, so the container cannot be
                // detached from outside the panel.
                if (!_allowClear)
                {
                    throw new InvalidOperationException("Can not Modify Control Collection.");
                }
                base.Remove(value);
            }

            public override void RemoveAt(int index)
            {
                if (!_allowClear)
                {
                    throw new InvalidOperationException("Can not Modify Control Collection.");
                }
                base.RemoveAt(index);
            }
        }
        #endregion
    }
    #endregion
}
