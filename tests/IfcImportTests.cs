/*
 * Tests IfcImport from start to finish. Each test either reads a checked-in IFC file from the data
 * folder or writes a small STEP file to a temporary path, then runs the importer through
 * Program.Run. The tests check the ImportResult's error message, its single model, entity
 * attributes, display colours and bounding box. ImportColumn builds the temporary file around one
 * extruded rectangular column, splicing in the schema name, unit lines, unit list and extra
 * instances that each test varies. Attribute resolves a value by attribute name so that the
 * assertions need no definition objects.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class IfcImportTests
    {
        /// <summary>
        /// #11 is a plain SI length unit with the milli prefix, so lengths in the file are taken as
        /// millimetres with a factor of 1.
        /// </summary>
        const string MillimetreUnit = "#11=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);";

        /// <summary>
        /// #11 is a conversion-based length unit worth 0.0254 of the SI metre #14, with exponents
        /// #12 marking it as length to the first power. One file unit should therefore come out as
        /// 25.4 mm.
        /// </summary>
        const string InchUnit = "#11=IFCCONVERSIONBASEDUNIT(#12,.LENGTHUNIT.,'inch',#13);#12=IFCDIMENSIONALEXPONENTS(1,0,0,0,0,0,0);" +
            "#13=IFCMEASUREWITHUNIT(IFCLENGTHMEASURE(0.0254),#14);#14=IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.);";

        /// <summary>
        /// Program.Run drives the importer's AsynchronousRead and returns its ImportResult. The
        /// flag given to the constructor is the same for every test here.
        /// </summary>
        static ImportResult Import(string path)
        {
            IfcImport import = new IfcImport(path, false);
            return Program.Run(import, import.AsynchronousRead);
        }

        /// <summary>
        /// A file of the schema with a column 4 x 2 x 10 in the unit #11 the given lines define, its property Camber = 2
        /// from a relation that also names the missing #999, and the other lines; the project's units are the given list.
        /// </summary>
        static ImportResult ImportColumn(string schema, string unitLines, string otherLines = "", string units = "#11")
        {
            // Each call gets its own uniquely named temporary file, which the STEP text below then
            // overwrites.
            string path = Path.GetTempFileName();
            // The project #1 names the unit assignment #10, whose list is the units argument.
            // Column #30 sits at the origin through #31/#32, and its body #35 extrudes the 4 x 2
            // rectangle #36 by 10 along +Z. The rectangle is centred on its placement, so it spans
            // -2..2 in X and 0..10 in Z. #999 is never defined, yet it is the owner history of
            // every rooted instance and a second target of the property relation #42.
            File.WriteAllText(path, "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION((''),'2;1');\nFILE_NAME('','',(''),(''),'','','');\n" +
                "FILE_SCHEMA(('" + schema + "'));\nENDSEC;\nDATA;\n" +
                "#1=IFCPROJECT('2Jo69Ck7R4Btr8UBs7FS7o',#999,$,$,$,$,$,$,#10);\n#10=IFCUNITASSIGNMENT((" + units + "));\n" + unitLines + "\n" +
                "#30=IFCCOLUMN('0S5HbrIFdNDOlC87Q$sexw',#999,'C1',$,$,#31,#33,$);\n#31=IFCLOCALPLACEMENT($,#32);\n" +
                "#32=IFCAXIS2PLACEMENT3D(#22,$,$);\n#22=IFCCARTESIANPOINT((0.,0.,0.));\n#33=IFCPRODUCTDEFINITIONSHAPE($,$,(#34));\n" +
                "#34=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#35));\n#35=IFCEXTRUDEDAREASOLID(#36,#32,#23,10.);\n" +
                "#23=IFCDIRECTION((0.,0.,1.));\n#36=IFCRECTANGLEPROFILEDEF(.AREA.,$,#26,4.,2.);\n#26=IFCAXIS2PLACEMENT2D(#27,$);\n" +
                "#27=IFCCARTESIANPOINT((0.,0.));\n#40=IFCPROPERTYSET('37O8QuKEh6D0JCk39QmJWi',#999,'P',$,(#41));\n" +
                "#41=IFCPROPERTYSINGLEVALUE('Camber',$,IFCLENGTHMEASURE(2.),$);\n" +
                "#42=IFCRELDEFINESBYPROPERTIES('2yFE_xzzdAIDhXzK2QkI3c',#999,$,$,(#30,#999),#40);\n" +
                otherLines + "\nENDSEC;\nEND-ISO-10303-21;\n");
            // The finally block deletes the file whether the import returns or throws, before the
            // caller's assertions run.
            try
            {
                return Import(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The lookup first tries the definition registered under the name. If that gives null, it
        /// takes the first definition of that name for which this entity holds a value. If neither
        /// exists, First throws and the test fails.
        /// </summary>
        static object Attribute(StruWalkerModel model, Entity entity, string name)
        {
            return entity.Attributes[model.GetAttributeDefinition(name) ?? model.AttributeDefinitions.First(x => x.Name == name && entity.Attributes.ContainsKey(x))];
        }

        [Fact]
        public void AsynchronousRead_ConvertsTheElementsOfAnIfc2x3File()
        {
            // The model name asserted below is the file name without its folder or extension.
            ImportResult result = Import(Path.Combine("data", "frame.ifc"));

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal("frame", model.Name);
            // This order fixes the indexes 0..3 used for column, beam, plate and opening on the
            // next line.
            Assert.Equal(new[] { "IfcColumn", "IfcBeam", "IfcPlate", "IfcOpeningElement" }, model.Entities.Select(x => Attribute(model, x, "ElementType")).ToArray());
            Entity column = model.Entities[0], beam = model.Entities[1], plate = model.Entities[2], opening = model.Entities[3];

            // Accented characters must come through the reading of the file's strings intact.
            Assert.Equal("HEA 200 élève", Attribute(model, column, "Description"));
            Assert.Equal("C-1", Attribute(model, column, "Tag"));
            Assert.Equal("HEA200", Attribute(model, column, "ProfileDefName"));
            // The value must be a boxed int equal to 30, the STEP instance number of the column.
            Assert.Equal(30, Attribute(model, column, "EntityNumber"));
            Assert.Equal("p1001", Attribute(model, beam, "Material_Piecemark"));
            Assert.Equal(12.5, ((Length)Attribute(model, column, "Camber")).Millimeters);
            Assert.Equal(false, Attribute(model, column, "IsExternal"));
            // In a STEP string an apostrophe is written twice, so this checks that it is read back
            // as one.
            Assert.Equal("it's primed", Attribute(model, column, "Note"));
            Assert.Equal(3000.0, ((Length)Attribute(model, column, "Length")).Millimeters);
            Assert.Equal("S355", Attribute(model, plate, "Material"));
            Assert.Equal("2i$w8BYy87dvani2xjLE$7", Attribute(model, opening, "VoidElements"));
            Assert.Equal(Color.Red.ToArgb(), column.DisplayColor.ToArgb());
            Assert.Equal(new[] { "HEA200", "RHS100x200x8" }, model.Profiles.Select(x => x.Name).ToArray());
            Assert.Equal(new[] { column, beam }, Assert.Single(model.Assemblies).Entities);

            // The box covers every entity of the model. Each check passes the actual point as the
            // failure message.
            Box bounds = model.BoundingBox;
            Assert.True(new Vector3(-100, -95, -10) == bounds.MinPoint, bounds.MinPoint.ToString());
            Assert.True(new Vector3(5000, 1500, 3200) == bounds.MaxPoint, bounds.MaxPoint.ToString());
        }

        [Fact]
        public void AsynchronousRead_ReportsAnUnknownSchemaAsError()
        {
            // IFC5 is not a schema the importer accepts, so there is no document, and the error
            // quotes the schema name.
            ImportResult result = ImportColumn("IFC5", MillimetreUnit);

            Assert.Null(result.Document);
            Assert.Contains("'IFC5'", result.ErrorMessage);
        }

        [Fact]
        public void AsynchronousRead_ReadsReferencesToMissingOrUnknownInstancesAsNull()
        {
            // #50 relates the column to #60, which is never defined. #51 is a complex instance of
            // the unknown types IFCX and IFCY. Beam #52 gives the relation #50 where a shape
            // should be. The read must still succeed, with the column as the only entity.
            ImportResult result = ImportColumn("IFC2X3", MillimetreUnit,
                "#50=IFCRELCONTAINEDINSPATIALSTRUCTURE('1TT1_NXa0IrleG6woopoDz',#999,$,$,(#30),#60);\n#51=(IFCX()IFCY('a'));\n" +
                "#52=IFCBEAM('2cVNVAc$hva9FrLhJ_r59e',#999,'B1',$,$,#31,#50,$);");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Entity column = Assert.Single(model.Entities);
            Assert.Equal("C1", Attribute(model, column, "Name"));
            Assert.Equal(2.0, ((Length)Attribute(model, column, "Camber")).Millimeters);
        }

        [Fact]
        public void AsynchronousRead_DecodesTheProjectGlobalIdIntoTheModelIdentifier()
        {
            // The expected identifier is the GUID text that the importer decodes from #1's
            // GlobalId.
            ImportResult result = ImportColumn("IFC2X3", MillimetreUnit);

            Assert.Equal("93c8624c-b876-c42f-7d48-78bd873dc1f2", Assert.Single(result.Document.Models).Identifier);
        }

        /// <summary>
        /// With inches, the extrusion depth of 10 becomes 254 mm, the profile's half width of 2
        /// becomes 50.8 mm, and the 2-unit Camber becomes 50.8 mm. Each value is compared to 6
        /// decimal places.
        /// </summary>
        [Theory]
        [InlineData(MillimetreUnit, 1.0)]
        [InlineData(InchUnit, 25.4)]
        public void AsynchronousRead_ScalesLengthsToMillimetres(string unitLines, double millimetres)
        {
            ImportResult result = ImportColumn("IFC2X3", unitLines);

            StruWalkerModel model = Assert.Single(result.Document.Models);
            Entity column = Assert.Single(model.Entities);
            Assert.Equal(10 * millimetres, model.BoundingBox.MaxPoint.Z, 6);
            Assert.Equal(2 * millimetres, model.BoundingBox.MaxPoint.X, 6);
            Assert.Equal(2 * millimetres, ((Length)Attribute(model, column, "Camber")).Millimeters, 6);
        }

        [Theory]
        [InlineData("IFC4", "#15=IFCSIUNIT(*,.ENERGYUNIT.,$,.JOULE.);")]
        [InlineData("IFC2X2_FINAL", "#15=IFCSIUNIT(*,.ENERGYUNIT.,$,.JOULE.);")]
        [InlineData("IFC2X2_FINAL", "#15=IFCSIUNIT(*,.LUMINOUSINTENSITYUNIT.,$,.CANDELA.);")]
        [InlineData("IFC2X2_FINAL", "#15=IFCMONETARYUNIT(.EUR.);")]
        public void AsynchronousRead_PassesOverProjectUnitsThatScaleNothing(string schema, string unitLine)
        {
            // The units argument "#11,#15" makes the project assign both units. #15 is an energy,
            // luminous intensity or monetary unit, and none of these may change the length factor,
            // so the top of the column stays at Z 10.
            ImportResult result = ImportColumn(schema, MillimetreUnit + unitLine, "", "#11,#15");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Single(model.Entities);
            Assert.Equal(10.0, model.BoundingBox.MaxPoint.Z, 6);
        }

        [Theory]
        [InlineData("IFC2X2_FINAL")]
        [InlineData("IFC2X3")]
        [InlineData("IFC4")]
        public void AsynchronousRead_ScalesMassesInPoundsToKilograms(string schema)
        {
            // The pound is defined as 0.45359237 of the SI kilogram #18. The quantity set #60,
            // assigned to the column by #62, gives NetWeight 100 pounds, so 100 x 0.45359237 =
            // 45.359237 kg is expected in all three schemas.
            ImportResult result = ImportColumn(schema, MillimetreUnit +
                "#15=IFCCONVERSIONBASEDUNIT(#16,.MASSUNIT.,'pound',#17);#16=IFCDIMENSIONALEXPONENTS(0,1,0,0,0,0,0);" +
                "#17=IFCMEASUREWITHUNIT(IFCMASSMEASURE(0.45359237),#18);#18=IFCSIUNIT(*,.MASSUNIT.,.KILO.,.GRAM.);",
                "#60=IFCELEMENTQUANTITY('0XkLjSgSOUpTP$j33ZyXOi',#999,'BaseQuantities',$,$,(#61));\n" +
                "#61=IFCQUANTITYWEIGHT('NetWeight',$,$,100.);\n#62=IFCRELDEFINESBYPROPERTIES('3ikASDTyPhQz0ziAFnPzMt',#999,$,$,(#30),#60);",
                "#11,#15");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(45.359237, ((Mass)Attribute(model, Assert.Single(model.Entities), "NetWeight")).Kilograms, 6);
        }

        [Fact]
        public void AsynchronousRead_Ifc2x2FillsOfAnOpeningWithoutEntityLeaveTheOthers()
        {
            // Opening #60 has a placement but no shape ($ in its representation slot), and #61
            // fills it with the column. The read must not fail, and only the column, still named
            // C1, becomes an entity.
            ImportResult result = ImportColumn("IFC2X2_FINAL", MillimetreUnit,
                "#60=IFCOPENINGELEMENT('3Wq6Ry8bX9Ih$2WzvK4y_0',#999,$,$,$,#31,$,$);\n" +
                "#61=IFCRELFILLSELEMENT('0xS9mNw4D0EfUk1c3Q5t8p',#999,$,$,#60,#30);");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal("C1", Attribute(model, Assert.Single(model.Entities), "Name"));
        }

        [Fact]
        public void AsynchronousRead_Ifc4StyledItemKeepsItsSurfaceColourPastOtherStyles()
        {
            // Styled item #64 on body #35 lists curve style #60 before surface style #63, which
            // shades in red #61. The column must still turn red, so a style that is not a surface
            // style does not end the search.
            ImportResult result = ImportColumn("IFC4", MillimetreUnit,
                "#60=IFCCURVESTYLE('axis',$,$,$,$);\n#61=IFCCOLOURRGB($,1.,0.,0.);\n#62=IFCSURFACESTYLESHADING(#61,0.);\n" +
                "#63=IFCSURFACESTYLE('red',.BOTH.,(#62));\n#64=IFCSTYLEDITEM(#35,(#60,#63),$);");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(Color.Red.ToArgb(), Assert.Single(model.Entities).DisplayColor.ToArgb());
        }

        [Theory]
        [InlineData("IFC2X2_FINAL")]
        [InlineData("IFC2X3")]
        public void AsynchronousRead_PassesOverASurfaceStyleGivenWithoutAssignment(string schema)
        {
            // In these schemas the styled item names the IfcSurfaceStyle directly rather than
            // through a presentation style assignment. The read must succeed and keep the column.
            ImportResult result = ImportColumn(schema, MillimetreUnit,
                "#61=IFCCOLOURRGB($,1.,0.,0.);\n#62=IFCSURFACESTYLESHADING(#61);\n#63=IFCSURFACESTYLE('red',.BOTH.,(#62));\n" +
                "#64=IFCSTYLEDITEM(#35,(#63),$);");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal("C1", Attribute(model, Assert.Single(model.Entities), "Name"));
        }

        [Theory]
        [InlineData("IFC4")]
        [InlineData("IFC2X3")]
        public void AsynchronousRead_PlacesAProfileCircleAtItsPosition(string schema)
        {
            // Member #70 sweeps a closed profile whose outer curve is a circle of radius 5 centred
            // at (100, 50). That gives a box maximum of 105 in X and 55 in Y, well beyond the
            // column's (2, 1), so these maxima come from the circle's placement.
            ImportResult result = ImportColumn(schema, MillimetreUnit,
                "#70=IFCMEMBER('1bD3fH5jK7lM9nP0qR2sT4',#999,'M1',$,$,#31,#71,$);\n#71=IFCPRODUCTDEFINITIONSHAPE($,$,(#72));\n" +
                "#72=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#73));\n#73=IFCEXTRUDEDAREASOLID(#74,#32,#23,10.);\n" +
                "#74=IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#75);\n#75=IFCCIRCLE(#76,5.);\n#76=IFCAXIS2PLACEMENT2D(#77,$);\n" +
                "#77=IFCCARTESIANPOINT((100.,50.));");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(2, model.Entities.Count);
            Assert.Equal(105.0, model.BoundingBox.MaxPoint.X, 6);
            Assert.Equal(55.0, model.BoundingBox.MaxPoint.Y, 6);
        }
    }
}
