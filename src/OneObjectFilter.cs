using System;
using System.Runtime.Serialization;
using SwdeFileModule;
using System.Data.OleDb;
using System.Windows.Forms;
namespace SwdeFileModule
{
    [Serializable]
    public class OneObjectFilter : Filter
    {
        /// <summary>
        /// Nazwa obiektu filtra
        /// </summary>
        public string OneObjectFilterName;

        /// <summary>
        /// Konstruktor filtra obiektowego
        /// </summary>
        /// <param name="equivalentFilter">filtr wskazywany przez ten filtr. </param>
        /// <param name="_tableName">nazwa tabeli w której znajduje się obiekt.</param>
        /// <param name="_oneObjectFilterName">nazwa obiektu.</param>
        public OneObjectFilter(Filter equivalentFilter,BaseProjection bp, string _tableName, string _oneObjectFilterName)
        {
            // When an equivalent filter is given, it becomes the source in Filters and records
            // this filter as a stepfather.
            MBaseProjection = bp;
            TableName = _tableName;
            OneObjectFilterName = _oneObjectFilterName;
            if (equivalentFilter != null)
            {
                Filters.Add(equivalentFilter);
                EquivalentFilter = equivalentFilter;
                EquivalentFilter.FilterStepfathers.Add(this);
            }
        }
        /// <summary>
        /// Konstruktor filtra obiektowego potomne dla funkcji serializacji i deserializacji
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="ctxt"></param>
        public OneObjectFilter(SerializationInfo info, StreamingContext ctxt)
        {
            GetSerialized(info,ctxt);
            OneObjectFilterName = (string)info.GetValue("OneObjectFilterName", typeof(string));

            // Marked stale so the first RefreshForView after loading recomputes the view.
            MustUpdateView = true;
        }

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("OneObjectFilterName", OneObjectFilterName);
        }

        /// <summary>
        /// Funckja przesłonięta.
        /// </summary>
        /// <returns>nazwa filtra</returns>
        public override string ToString()
        {
            // Returns the object name, which may be null.
            return OneObjectFilterName;
        }

        /// <summary>
        /// Funkcja wymusza odświeżenie na wszystkich ojcach. Poprzez ojców jest wywołane drzewo odświeżania podległe temu filtrowi.
        /// </summary>
        public override  void RefreshForView()
        {


            // Only MustUpdateView is checked here. A stale result alone does not trigger this
            // refresh.
            if (!MustUpdateView)
                return;
            // Sources are refreshed first, so the combined set reflects their current user
            // selections.
            foreach (Filter f in Filters)
            {
                f.RefreshForResult();
            }

            if (OnlyCommonPart)
                IntersectFilters(this, Filters);
            else
                SumFilters(this, Filters);


            MustUpdateView = false;
        }

        /// <summary>
        /// Funkcja filtruje zaznaczenie użytkownika.
        /// </summary>
        public override void RefreshForResult()
        {

            // There is no flag check. The user selection is reapplied on every call, and the
            // sources are not refreshed.
            FilterUserSelection();
            MustUpdateResult = false;

        }

        /// <summary>
        /// Funckja bezwarunkowo wymusza odświeżenie na wszystkich ojcach.
        /// </summary>
        public override void UnconditionalView()
        {

            // Otherwise the same as RefreshForView, but the flags are ignored and left as they
            // are.
            foreach (Filter f in Filters)
            {
                f.RefreshForResult();
            }

            if (OnlyCommonPart)
                IntersectFilters(this, Filters);
            else
                SumFilters(this, Filters);
        }
    }
}
