/*
 * Writes an entity to a file as an XML Schema carrying DFDL annotations. PublishSpec calls
 * GetDfdl, which builds a root element named after the entity with an anonymous complex type.
 * GetDfdl fills that type's sequence through AddSchemaAttributes, compiles the schema and
 * serialises it to a string with the xsd and dfdl prefixes. AddSchemaAttributes walks the entity's
 * attributes recursively, nesting a complex type for each attribute that is itself an entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.Services.Publishers
{
    public class DfdlEntityPublisher : IPublisher
    {
        private Entity _entity;
        private List<Attribute> _entityAttributeTree;
        private readonly IDomainProxy _domainProxy;
        private string _filename;
        /// <summary>
        /// Shared document used only as a factory for dfdl:length attribute nodes. Those nodes are
        /// attached to schema elements, not added to this document's tree.
        /// </summary>
        private static XmlDocument dummyDoc = new XmlDocument();

        public DfdlEntityPublisher(
                        IDomainProxy domainProxy,
                        string filename,
                        Entity entity, 
                        List<Attribute> entityAttributeTree,
                        List<IPublishedItem> publishHistory)
        {
            _entity = entity;
            _entityAttributeTree = entityAttributeTree;
            _domainProxy = domainProxy;
            _filename = filename;
        }

        public void PublishSpec()
        {
            string xsd = GetDfdl(_entity);
            // A StreamWriter built from just a path overwrites any existing file.
            using (StreamWriter outfile = new StreamWriter(_filename))
            {
                outfile.Write(xsd);
                outfile.Flush();
            }
        }
        private string GetDfdl(Entity entity)
        {
            // Create a new XmlSchema.
            XmlSchema schema1 = new XmlSchema();
            XmlSchemaElement root = new XmlSchemaElement();
            root.Name = entity.Name;
            schema1.Items.Add(root);
            XmlSchemaComplexType rootType = new XmlSchemaComplexType();
            XmlSchemaSequence rootSequence = new XmlSchemaSequence();
            rootType.Particle = rootSequence;
            root.SchemaType = rootType;
            // Add the schema elements and attributes
            AddSchemaAttributes(rootSequence, entity);

            // Add the schema to a new schema set and compile it.
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // With a handler attached, Compile reports schema errors and warnings through it
            // instead of throwing. An invalid schema is therefore still written out after its
            // messages go to the console.
            schemaSet.ValidationEventHandler += ValidationCallbackOne;
            schemaSet.Add(schema1);
            schemaSet.Compile();

            XmlSchema newSchema1 = new XmlSchema();
            // Only one schema was added, so the loop leaves newSchema1 as the compiled copy of it.
            foreach (XmlSchema schema2 in schemaSet.Schemas())
            {
                newSchema1 = schema2;
            }
            
            // Registering these prefixes makes the output use xsd: and dfdl: rather than generated
            // prefixes.
            XmlNamespaceManager xnm = new XmlNamespaceManager(new NameTable());
            xnm.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
            xnm.AddNamespace("dfdl", "http://www.ogf.org/dfdl/dfdl-1.0/");
            string returnString= null;
            using (MemoryStream ms = new MemoryStream())
            {
                newSchema1.Write(ms, xnm);
                // Rewinds after writing; without this, ReadToEnd would start at the end of the
                // stream and return an empty string.
                ms.Position = 0;
                StreamReader sr = new StreamReader(ms);
                returnString = sr.ReadToEnd();
            }
            return returnString;
        }
        private void AddSchemaAttributes(XmlSchemaSequence sequence, Entity entity, List<Guid?> path = null)
        {
            // Reloads the entity by its ID so its Attributes list is filled, including for nested
            // entity types reached by recursion. path holds the entities written above this one.
            entity = _domainProxy.GetEntity(entity.EntityId);
            // A fresh copy per call means the list holds only this branch's ancestors. Siblings
            // never see each other's entries, so the same entity may appear in two separate
            // branches.
            path = new List<Guid?>(path ?? new List<Guid?>()) { entity.EntityId };
            // Add a child element.
            foreach (Attribute attribute in entity.Attributes)
            {
                XmlSchemaElement child = new XmlSchemaElement();
                child.Name = attribute.Name;
                // XSD defaults both occurrence bounds to 1, so they are written only when they
                // differ. For example, MinOccurs 0 with MaxOccurs -1 gives minOccurs="0"
                // maxOccurs="unbounded", because decimal.MaxValue is how XmlSchemaParticle
                // represents unbounded.
                if (!(attribute.MinOccurs == 1 && attribute.MaxOccurs == 1))
                {
                    child.MinOccurs = attribute.MinOccurs;
                    if (attribute.MaxOccurs == -1)
                    {
                        child.MaxOccurs = decimal.MaxValue;
                    }
                    else
                    {
                        child.MaxOccurs = attribute.MaxOccurs;
                    }
                }
                sequence.Items.Add(child);
                if (attribute.IsEntityType == true)
                {
                    XmlSchemaComplexType childType = new XmlSchemaComplexType();
                    child.SchemaType = childType;
                    XmlSchemaSequence childSequence = new XmlSchemaSequence();
                    childType.Particle = childSequence;
                    // Recurses into the nested entity, unless it is already being written higher up
                    // the path (an entity that contains itself); its element is then left empty.
                    if (!path.Contains(attribute.EntityTypeId))
                        AddSchemaAttributes(childSequence, attribute.EntityType, path);
                }
                else
                {
                    // Only STRING maps to an XSD type: it gets xs:string plus a dfdl:length
                    // attribute taken from the attribute's Length. Every other data type leaves
                    // the element with no type name.
                    switch (attribute.DataType.Name.ToUpper())
                    {
                        case "STRING":
                            child.SchemaTypeName = new System.Xml.XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");
                            XmlAttribute unknownAttribute = dummyDoc.CreateAttribute("dfdl", "length", "http://www.ogf.org/dfdl/dfdl-1.0/");
                            unknownAttribute.Value = attribute.Length.ToString();
                            child.UnhandledAttributes = new XmlAttribute[] { unknownAttribute };
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Prints each validation message; nothing is collected or rethrown.
        /// </summary>
        private static void ValidationCallbackOne(Object sender, ValidationEventArgs args)
        {
            Console.WriteLine(args.Message);
        }
    }

}
