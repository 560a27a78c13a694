/*
 * Keeps an ordered collection of Instruction objects and converts it to and from XML. The
 * XmlInclude list names every subtype the serializer may meet, so mixed instructions round-trip
 * under the ArrayOfInstruction root; a subtype missing from it cannot be serialized inside this
 * collection. Each item added or inserted gets this collection as its Parent, and the
 * CollectionBase hooks reject anything that is not an Instruction. Loading comes in two forms: a
 * quiet one that returns null on failure, and one that lets the exception through.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using logger;
using TemplateObjet;
using Filters;


namespace RenviNex.Replication
{
    [Serializable]
    [XmlInclude(typeof(Instruction))]
    [XmlInclude(typeof(InstructionIU))]
    [XmlInclude(typeof(InstructionInsert))]
    [XmlInclude(typeof(InstructionUpdate))]
    [XmlInclude(typeof(InstructionDelete))]
    [XmlInclude(typeof(InstructionQuarantaine))]
    [XmlInclude(typeof(InstInsertMagasin))]
    [XmlInclude(typeof(InstPublishCritmod))]
    [XmlInclude(typeof(InstUpdateNoInterne))]
    [XmlInclude(typeof(InstDeleteLien))]
    [XmlInclude(typeof(InstructionDeleteWithCondition))]
    [XmlInclude(typeof(InstructionUpdateWithCondition))]
    [XmlInclude(typeof(InstInsToUpdate))]
    [XmlInclude(typeof(InstQuanrantaineWithCondition))]
    [XmlInclude(typeof(InstGeneralResync))]
    [XmlInclude(typeof(InstMajBon))]
    [XmlInclude(typeof(InstMajCarte))]
    [XmlInclude(typeof(InstArticle))]
    [XmlInclude(typeof(InstCommande))]
    [XmlInclude(typeof(InstGencodMagic))]
    [XmlInclude(typeof(RefXMLField))]
    [XmlInclude(typeof(AutoIncrementStringField))]
    [XmlInclude(typeof(UField))]
    [XmlInclude(typeof(IUDetPlan))]
    [XmlInclude(typeof(InstPlantAchat))]
    [XmlInclude(typeof(GenerationInst))]
    [XmlInclude(typeof(InstSQL))]
    [XmlInclude(typeof(GenPlan))]
    [XmlInclude(typeof(InstMappage))]
    [XmlInclude(typeof(InstQuarantaineMasse))]
    [XmlInclude(typeof(InstructionUpdateMasse))]
    [XmlInclude(typeof(InstructionDeleteMasse))]
    [XmlInclude(typeof(InstArticleSansPrix))]
    [XmlInclude(typeof(InstructionTache))]
    [XmlInclude(typeof(DupliqueArticle))]
    [XmlInclude(typeof(InstUpdateMagasin))]
    [XmlInclude(typeof(InsInsertMagic))]
    [XmlInclude(typeof(InstInsertToUpdateMagic))]
    [XmlInclude(typeof(InsertPhoto))]
    [XmlInclude(typeof(InstInsertLienMagic))]
    [XmlInclude(typeof(InsUpdateMagic))]
    [XmlInclude(typeof(InsSignerVente))]
    [XmlInclude(typeof(InsGrandTicket))]
    [XmlInclude(typeof(InsRevEntite))]
    [XmlInclude(typeof(InsRevUser))]
    [XmlInclude(typeof(InsArchive))]
    [XmlInclude(typeof(InsRevReglement))]
    [XmlInclude(typeof(InsUpdateConditionMagic))]
    [XmlInclude(typeof(InstMajDetvteMagic))]
    [XmlInclude(typeof(InstrCleanRep))]
    [XmlInclude(typeof(InstUpdatePolaris))]
    [XmlInclude(typeof(InstBlockLienMagic))]
    [XmlInclude(typeof(InsAddSolde))]
    [XmlInclude(typeof(MagasinQuarantaine))]
    [XmlInclude(typeof(InstMajCdeCliMagic))]
    [XmlInclude(typeof(InsUpdateSurLeNUR))]
    [XmlRoot("ArrayOfInstruction")]
    public class Instructions : System.Collections.CollectionBase
    {
        /// <summary>
        /// Excluded from both binary and XML serialization, so it is not restored when a collection
        /// is loaded.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected internal Instruction InstructionParent;
        public Instruction this[int index]
        {
            get
            {
                return ((Instruction)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(Instruction value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// The bulk overloads append in source order through List.Add, so each item still passes
        /// validation and receives its Parent.
        /// </summary>
        public void Add(Instruction[] value)
        {
            foreach (Instruction inst in value)
            {
                List.Add(inst);
            }
        }

        public void Add(Instructions value)
        {
            foreach (Instruction inst in value)
            {
                List.Add(inst);
            }
        }

        public void Add(List<Instruction> value)
        {
            foreach (Instruction inst in value)
            {
                List.Add(inst);
            }
        }

        public int IndexOf(Instruction value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, Instruction value)
        {
            List.Insert(index, value);
        }

        public void Remove(Instruction value)
        {
            List.Remove(value);
        }

        public bool Contains(Instruction value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// CollectionBase runs this after Add and Insert but not after replacement through the
        /// indexer, so only items entering by those calls get Parent set here.
        /// </summary>
        protected override void OnInsertComplete(int index, Object value)
        {
            (value as Instruction).Parent = this;
  
            base.OnInsertComplete(index, value);
        }

        protected override void OnInsert(int index, Object value)
        {
            if (!(value is Instruction))
            {
                throw new ArgumentException("value must be of type Instruction.", "value");
            }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is Instruction))
            {
                throw new ArgumentException("value must be of type Instruction.", "value");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is Instruction))
            {
                throw new ArgumentException("newValue must be of type Instruction.", "newValue");
            }
        }

        /// <summary>
        /// Also rejects null, since null is not an Instruction, so the Parent assignment above
        /// always has an object.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is Instruction))
            {
                throw new ArgumentException("value must be of type Instruction.");
            }
        }

        /// <summary>
        /// The serializer is built for the runtime type of the collection, so a derived collection
        /// is written as itself.
        /// </summary>
        public void SaveAsXML(System.IO.Stream s)
        {
            XmlTextWriter XmlText = new XmlTextWriter(s, Encoding.UTF8);
            XmlText.Indentation = 0;
            XmlSerializer ser = new XmlSerializer(GetType());

            ser.Serialize(XmlText, this);
        }

        public void SaveAsXML(System.IO.TextWriter s)
        {
            XmlTextWriter XmlText = new XmlTextWriter(s);
            XmlText.Indentation = 0;
            XmlSerializer ser = new XmlSerializer(GetType());

            ser.Serialize(XmlText, this);
        }

        /// <summary>
        /// Produces an indented copy: the collection is serialized to a string, parsed into an
        /// XmlDocument and saved again with four-space indents. CloseOutput false leaves the
        /// caller's writer open once the XmlWriter is disposed.
        /// </summary>
        public void SaveToHumanXmlStream(TextWriter Stream)
        {
            XmlDocument Document = new XmlDocument();

            Document.LoadXml(ToXml());

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CloseOutput = false;
            settings.Encoding = Stream.Encoding;
            settings.NewLineOnAttributes = false;
            settings.Indent = true;
            settings.IndentChars = "    ";
            using (XmlWriter xmlw = XmlWriter.Create(Stream, settings))
            {
                Document.Save(xmlw);
            }
        }

        /// <summary>
        /// The public loaders fix the type to Instructions and return null on any failure.
        /// </summary>
        public static Instructions LoadFromXML(System.IO.Stream s)
        {
            return LoadFromXML(s, typeof(Instructions));
        }

        public static Instructions LoadFromXML(System.IO.TextReader s)
        {
            return LoadFromXML(s, typeof(Instructions));
        }

        /// <summary>
        /// Any deserialization exception is swallowed and reported as null.
        /// </summary>
        protected static Instructions LoadFromXML(System.IO.Stream s, Type t)
        {
            XmlSerializer ser = new XmlSerializer(t);

            try
            {
                return (Instructions)ser.Deserialize(s);
            }
            catch
            {
                return null;
            }
        }

        protected static Instructions LoadFromXML(System.IO.TextReader s, Type t)
        {
            XmlSerializer ser = new XmlSerializer(t);

            try
            {
                return (Instructions)ser.Deserialize(s);
            }
            catch
            {
                return null;
            }
        }

        protected static Instructions LoadFromXMLWithError(System.IO.TextReader s, Type t)
        {
            XmlSerializer ser = new XmlSerializer(t);
            return (Instructions)ser.Deserialize(s);
        }

        /// <summary>
        /// Wraps the text in a StringReader and goes through the quiet TextReader loader, so
        /// invalid text yields null.
        /// </summary>
        public static Instructions LoadFromXML(string DonneeXml)
        {
            return LoadFromXML(new StringReader(DonneeXml));
        }

        /// <summary>
        /// Tries the quiet load first. Only when that gives null is the text parsed again without a
        /// catch, so the caller receives the exception; a bad document is therefore read twice.
        /// </summary>
        public static Instructions LoadFromXMLWithError(string DonneeXml)
        {
            Instructions inst = LoadFromXML(new StringReader(DonneeXml));

            if (inst == null)
            {
                inst = LoadFromXMLWithError(new StringReader(DonneeXml), typeof(Instructions));
            }
            return inst;
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the XML declaration in the returned text names that
        /// encoding.
        /// </summary>
        public string ToXml()
        {
            System.IO.StringWriter XmlStreamWriter = new System.IO.StringWriter();
            SaveAsXML(XmlStreamWriter);
            return XmlStreamWriter.ToString();
        }

        public bool IsSame(Instructions Other)
        {
            return AutoObject.StaticCompareTo(this, Other) == 0 ? true : false;
        }

        /// <summary>
        /// Vide les tampons statiques des instructions après une restauration.
        /// </summary>
        public static void AppeleMoiApresRestauration()
        {
            InstructionIU.ClearBuffer();
            AutoCodeBarres.ClearBuffer();
            AutoMulti.ClearBuffer();
            Instruction.ClearBuffer();
            ContexteMetier.ClearBuffer();
        }
    }
}
