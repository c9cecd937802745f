/*
 * Turns a SWDE file first into table patterns and then into rows, through two calls that must come
 * in order. ParsePatterns walks the sections from the start, collecting attributes and relations
 * from SP sections and table types from ST sections. It stops at the first SO section and keeps
 * it. ParseRows then lazily yields one TableRow per SO record and, when layers are enabled, writes
 * geometry to per-table layers. Records whose topology references are not yet known are deferred
 * until every record has been read.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace SwdeFileModule
{
    // Encapsulates any methods which operates strictly on the passed SwdeFile and do not use any States.
    public class SwdeParser
    {
        public SwdeParser(SwdeFile _swdeFile)
        {
            swdeFile = _swdeFile;
        }
        private SwdeFile swdeFile;
        private SOSection soSection;

        //===========LINE I SWDE=================================================
        //Line ma zdefiniowane kryteria.
        //Sa to:
        //1-absolutnie koniec
        //2-absolutnie poczatek
        //3-absolutnie bzdura
        //4-koniec sekcji
        //5-koniec rekordu
        //6-opis atrybutu
        //7-opis relacji
        //8-Atrybut pozostawiony w danych dla obiektu
        //9-relacja pozostawiona w dancyh dla obiektu
        //10-atrybut wielowartosciowy
        //11-relacja wielowartosciowa
        //12-relacja pojedyncza
        //13-nowa nazwa dla atrybutu
        //14-nowa nazwa dla elementu (czyli po ludzku "relacji")
        //15-Przynaleznosc wersja - kilka kolejnych linii, o wartosci 0 lub 1
        //16-opis typu obiektu
        //17-atrybut wynikajacy z aplikacji UWAGA! to nie dotyczy slownika atrybutow
        //18-relacja wynikajaca z aplikacji

        public SwdeTablePatterns ParsePatterns()
        {
            #region Uzyte zmienne

            SwdeTablePatterns res = new SwdeTablePatterns();
            // The patterns object is attached to the file before any section is read, so it is
            // reachable through swdeFile during parsing.
            swdeFile.MSwdeTablePatterns = res;
            swdeFile.MoveFirst();

            #endregion Uzyte zmienne

            do
            {

                #region petla parsujaca pliki swde

                Section es = swdeFile.CurrentSection;
                es.MoveFirst();
                if (es is SPSection)
                {
                    foreach (Attribute attribute in (es as SPSection).GetAttributes())
                    {
                        res.MAttributeCollection.Add(attribute.Name, attribute);
                    }
                    // Relations are read after all attributes of the section and receive the
                    // patterns collected so far.
                    foreach (Relation relation in (es as SPSection).GetRelations(res))
                    {
                        res.MRelationCollection.Add(relation.Name, relation);
                    }
                }//SP
                else if (es is STSection)
                {
                    bool IsBadType = false;
                    foreach (STRecord tr in (es as STSection).GetRecords())
                    {
                        IsBadType = tr.IsComplex();

                        string name = tr.GetName();
                        // Each table type is seeded from the dictionary entry for its name, then
                        // filled with field attributes and elements keyed by attribute or relation
                        // name.
                        TableType SwdeCt = new TableType(TableType.Dictionary.GetValue(name));

                        SwdeCt.CommentName = tr.GetCommentName();
                        SwdeCt.MBaseType = tr.GetBaseType();
                        SwdeCt.Name = name;


                        foreach (FieldAttribute attribute in tr.GetAttributes())
                        {
                            SwdeCt.FieldAttributes.Add(attribute.MAttribute.Name, attribute);
                        }
                        foreach (FieldElement relation in tr.GetElements())
                        {
                            SwdeCt.FieldElements.Add(relation.MRelation.Name, relation);
                        }


                        res.MTableTypesCollection.Add(name, SwdeCt);
                        es.MoveNext();
                    }
                }//ST

                // This is a plain if, not else if, so SP and ST sections also reach the skip loop
                // below. An SO section ends the method here, with the section kept for ParseRows.
                if (es is SOSection)
                {
                    #region Budowa relacji i atrybutow polaczona z dodaniem do MTableTypes tylko obiektow bazodanowych

                    soSection = es as SOSection;
                    return res;

                    #endregion Budowa relacji i atrybutow
                }
                Record tg;
                do
                {
                    tg = es.CurrentRecord;
                    tg.MoveFirst();
                    while (!tg.Eof())
                    {
                        tg.MoveNext();
                    }
                    es.MoveNext();
                }
                while (!es.Eof());
                #endregion petla parsujaca pliki swde

                swdeFile.MoveNext();
            }
            while (!swdeFile.Eof());

            // This is reached only when the file ends without an SO section; soSection then stays
            // null.
            return res;
        }

        public IEnumerable<TableRow> ParseRows(BaseMirrorTableTypeCollection mirrors, TableCreatorTemplate template,string dir)
        {
            // The mirrors are stored statically on SOSection, so each call replaces the mirrors
            // seen by every SOSection.
            SOSection.Mirrors = mirrors;

            // The Excel dictionary maps table names to layer names; its path is fixed under
            // GeneralDirectory.
            ExcelDictionary xl = new ExcelDictionary(General.GeneralDirectory + "slowniki\\slownik_nazwy_typow.xls");
            LocationInfoSpliter.TER = new TERYT(General.GeneralDirectory);
            // Rows whose geometry references unknown arcs are kept here and written after the main
            // loop.
            List<KeyValuePair<TableRow, GeoRecord>> problematicRecords = new List<KeyValuePair<TableRow, GeoRecord>>();

            TableRow rl;
            // ParsePatterns must have run first, since soSection is set only there.
            foreach (SORecord ec in soSection.GetRecords())
            {
                // A non-null type gets its identification fields from the template before the row
                // is built. On null, the row is built on the in-memory type of the mirror for the
                // record's table name.
                TableType ea = ec.CreateIfDoesNotExist();
                if (ea!=null)
                {
                    ea.AddIdentificationFields(template);
                    rl=ec.GetTableRow(ea,template);
                    // Set before the row is handed on, so the caller sees its LocationInfo.
                    if (rl.MTableType.LocationIdentifierName != "") rl.LocationInfo = new LocationInfoSpliter(rl.FindAttributeValue(rl.MTableType.LocationIdentifierName));
                    // Execution pauses here until the caller asks for the next row, so the
                    // geometry work below for this record runs only then. The layers are closed
                    // only if the caller enumerates to the end.
                    yield return rl;
                }
                else
                {
                    rl=ec.GetTableRow(mirrors[ec.TableName].InMemoryTableType,template);
                    if (rl.MTableType.LocationIdentifierName != "") rl.LocationInfo = new LocationInfoSpliter(rl.FindAttributeValue(rl.MTableType.LocationIdentifierName));
                    yield return rl;
                }





                // Steps past the X line that ends the record before the next record's header is
                // read.
                if (swdeFile.Delimiter.IsRecordEnd(swdeFile.LastLine)) swdeFile.NextLine();

                //IF its Geo than we save some spatial data
                if ((!(ec is NoSpatialRecord) || ec.TableName == "RC") && GeoLayer.CREATE_LAYER && ec is GeoRecord)
                {
                    // An RC record without geometry (NoSpatialRecord) has nothing to place.
                    GeoRecord rd = ec as GeoRecord;

                    //Check if any line references unknown arc
                    //if this happens we want to create layer after SO section
                    if (rd.AreThereAnyUnknownTopologyReferences) problematicRecords.Add(new KeyValuePair<TableRow, GeoRecord>(rl, rd));

                    else
                        foreach(GeoRow rg in rd.GetGeoRows(mirrors))
                        {
                            // The table's link to a geo file is created on the first geometry row
                            // for that table.
                            if (mirrors[ec.TableName].MMirrorTableRelationToGeoFile == null)
                            {
                                mirrors[ec.TableName].MMirrorTableRelationToGeoFile = new MirrorTableRelationToGeoFile();
                            }
                            if (mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer == null)
                            {
                                // The layer name comes from the Excel dictionary, with the table
                                // name used when the lookup gives an empty string. LayerName
                                // becomes the layer name plus the suffix plus .shp; for example,
                                // name A and suffix B give AB.shp.
                                string s=xl.GetValue(ec.TableName);
                               mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer =
                                                  new GeoLayer(dir, s==""?ec.TableName:s,mirrors[ec.TableName].InMemoryTableType);
                                mirrors[ec.TableName].LayerName = mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer.LayerName + mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer.Suffix +".shp";
                            }

                            if (mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer != null)
                                mirrors[ec.TableName].MMirrorTableRelationToGeoFile.MGeoLayer.Insert(rg, ec.TableName);
                        }
                }
            }
            if (GeoLayer.CREATE_LAYER)
            {
                // Deferred records are handled only now, after every SO record has been read.
                foreach (KeyValuePair<TableRow, GeoRecord> problematicRecord in problematicRecords)
                {
                    
                    foreach (GeoRow rg in problematicRecord.Value.GetGeoRows(mirrors))
                    {
                        // Here the mirror is chosen by the row's table type name, while the insert
                        // below uses the record's TableName. A layer receives these rows only when
                        // both names refer to the same mirror.
                        if (mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile == null)
                        {
                            mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile = new MirrorTableRelationToGeoFile();
                        }
                        if (mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer == null)
                        {
                            string s = xl.GetValue(problematicRecord.Value.TableName);
                            mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer =
                                              new GeoLayer(dir, s == "" ? problematicRecord.Value.TableName : s, mirrors[problematicRecord.Key.MTableType.Name].InMemoryTableType);
                            mirrors[problematicRecord.Key.MTableType.Name].LayerName = mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer.LayerName + mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer.Suffix + ".shp";
                        }

                        if (mirrors[problematicRecord.Key.MTableType.Name].LayerName == null || mirrors[problematicRecord.Key.MTableType.Name].LayerName == "")
                        {
                            mirrors[problematicRecord.Key.MTableType.Name].LayerName = mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer.LayerName + mirrors[problematicRecord.Key.MTableType.Name].MMirrorTableRelationToGeoFile.MGeoLayer.Suffix + ".shp";
                        }
                        if (mirrors[problematicRecord.Value.TableName].MMirrorTableRelationToGeoFile.MGeoLayer != null)
                        {
                            mirrors[problematicRecord.Value.TableName].MMirrorTableRelationToGeoFile.MGeoLayer.Insert(rg, problematicRecord.Value.TableName);
                        }
                    }
                }
            }
            // Closes every layer opened in either pass. This runs only if the enumeration reaches
            // its end.
            if (GeoLayer.CREATE_LAYER)
            {
                foreach (KeyValuePair<string, BaseMirrorTableType> gg in mirrors)
                {
                    if (gg.Value.MMirrorTableRelationToGeoFile != null && gg.Value.MMirrorTableRelationToGeoFile.MGeoLayer!=null)
                        gg.Value.MMirrorTableRelationToGeoFile.MGeoLayer.CloseLayer();
                }
            }
            
        }
       
    }
}
