/*
 * A filter over a geometry layer. Its set comes from its input filters or, when it has none, from
 * every row of TableName. RefreshForView and RefreshForResult pass work to each other through two
 * flags: building the view sets MustUpdateResult, and building the result sets MustUpdateView
 * again.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.Serialization;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.Union;

namespace SwdeFileModule
{
    [Serializable]
    public class GeometryFilter : Filter
    {
        /// <summary>
        /// nazwa warstwy-filtra Gemetrycznego
        /// </summary>
        public string GeoFilterName;



        /// <summary>
        /// Links the equivalent filter in the same way as the other filters, then stores the
        /// projection, the table and the layer name.
        /// </summary>
        public GeometryFilter(Filter equivalentFilter, BaseProjection baseProjection, string tableName, string geoFilterName)
        {
            if (equivalentFilter != null)
            {
                EquivalentFilter = equivalentFilter;
                Filters.Add(equivalentFilter);
                EquivalentFilter.FilterStepfathers.Add(this);
            }
            MBaseProjection = baseProjection;
            TableName = tableName;
            GeoFilterName = geoFilterName;



        }

        public GeometryFilter(SerializationInfo info, StreamingContext ctxt)
        {
            GetSerialized(info, ctxt);
            GeoFilterName = (string)info.GetValue("GeoFilterName", typeof(string));
        }

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("GeoFilterName", GeoFilterName);
        }



        /// <summary>
        /// Geometry filters take values, which are their step-fathers (parent attributeFilters or value-in-databese filters) setting their sets applicable for them.
        /// This method checks,calculates and sets sets and reinitializes lists, which were favouring updating of the structures dependent to this type of filter,
        /// but also valueFilters.
        /// </summary>
        public override void RefreshForView()
        {




            if (!MustUpdateView && !MustUpdateResult)
                return;
            // With inputs, each one is brought up to date and their sets are intersected or summed
            // into this filter's temporary table.
            if (Filters.Count > 0)
            {
                foreach (Filter f in Filters)
                {
                    f.RefreshForResult();
                }

                if (OnlyCommonPart)
                    IntersectFilters(this, Filters);
                else
                    SumFilters(this, Filters);
                
            }
            else
            {
                // With no inputs, the temporary table is recreated with the _ID and _IDR of every
                // row of TableName.
                DeleteTmpTable(DataBaseTemporaryTableName);
                MBaseProjection.Command.CommandText = "select [_ID],[_IDR] into [" + DataBaseTemporaryTableName + "] from [" + TableName + "]";
               MBaseProjection.Command.ExecuteNonQuery();
               
            }

            // Example: after this call MustUpdateView is false and MustUpdateResult is true, so
            // the next RefreshForResult recomputes, and that call sets MustUpdateView back to
            // true.
            MustUpdateView = false;
            MustUpdateResult = true;
        }




        public override void RefreshForResult()
        {
            if (!MustUpdateResult)
                return;
             // The set is rebuilt unconditionally before the user selection is applied, so the
             // selection works on a freshly combined set.
             UnconditionalView();
             FilterUserSelection();
             MustUpdateResult = false;
             MustUpdateView = true;

        }



        /// <summary>
        /// Does the same work as RefreshForView but without checking the flags or changing them.
        /// </summary>
        public override void UnconditionalView()
        {

            if (Filters.Count > 0)
            {
                foreach (Filter f in Filters)
                {
                    f.RefreshForResult();
                }

                if (OnlyCommonPart)
                    IntersectFilters(this, Filters);
                else
                    SumFilters(this, Filters);

                
            }
            else
            {
                DeleteTmpTable(DataBaseTemporaryTableName);
                MBaseProjection.Command.CommandText = "select [_ID],[_IDR] into [" + DataBaseTemporaryTableName + "] from [" + TableName + "]";
               MBaseProjection.Command.ExecuteNonQuery();

            }


        }
    }
}
