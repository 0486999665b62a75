using System;

namespace NorleVio.DtExec.TestApplication
{
    #region ObjectXMLSerializer Class
    /// <summary>
    /// This class provides static methods for Saving and Loading serialized 
    /// objects via the XMLSerializer and Stream classes.
    /// </summary>
    /// <remarks>
    /// All that is required is an object that can be serialized by the XMLSerializer,
    /// and you're in business to easily Save and Retrieve instances on these
    /// objects.
    /// </remarks>
    public class ObjectXMLSerializer
    {
        #region ObjectXMLSerializer() Constructor
        /// <summary>
        /// This is the constructor for the ObjectXMLSerializer class.
        /// </summary>
        public ObjectXMLSerializer()
        {
        }
        #endregion ObjectXMLSerializer() Constructor


        #region Load(Object ObjectToLoad, string XMLFilePathName) Method
        /// <summary>
        /// This method opens a FileStream and loads the serialized
        /// object in XML format into the ObjectToLoad parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        public virtual object Load(object ObjectToLoad, string XMLFilePathName)
        {
            // The passed object is used only for its runtime type, which chooses the
            // XmlSerializer, so it must not be null. Because the parameter is passed by value, the
            // caller's variable is not changed and the result must be taken from the return value.
            ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName,
                                                  null);
            return ObjectToLoad;
        }
        #endregion Load(Object ObjectToLoad, string XMLFilePathName) Method


        #region Load(Object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat) Method
        /// <summary>
        /// This method opens a FileStream and loads the serialized
        /// object in XML format into the ObjectToLoad parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <param name="SerializedFormat">An option that specifies the
        /// deserialization engine to use.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        public virtual object Load(object ObjectToLoad, string XMLFilePathName,
                                   SerializedFormatType SerializedFormat)
        {
            // Any value other than Binary, including a cast value outside the enum, falls through
            // to the XML path.
            switch (SerializedFormat)
            {
                case SerializedFormatType.Binary:
                    // On the binary path the passed object is never read. The stream alone decides
                    // the type of the object returned.
                    ObjectToLoad = LoadFromBinaryFormat(ObjectToLoad, XMLFilePathName, null);
                    break;
                case SerializedFormatType.Document:
                default:
                    ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName, null);
                    break;
            }
            return ObjectToLoad;
        }
        #endregion Load(Object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat) Method


        #region Load(Object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat, IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method opens an IsolatedStorageFileStream and loads
        /// the serialized object in XML format into the ObjectToLoad
        /// parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <param name="SerializedFormat">An option that specifies the
        /// deserialization engine to use.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        /// <remarks>
        /// For additional information on using IsolatedStorage for object
        /// storage, review the help documentation for the IsolatedStorage
        /// classes.
        /// </remarks>
        public virtual object Load(object ObjectToLoad, string XMLFilePathName, 
                                   SerializedFormatType SerializedFormat,
                                   System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            // Same dispatch as the overload above, but it reads from the given isolated storage
            // store. A null store means an ordinary file path.
            switch (SerializedFormat)
            {
                case SerializedFormatType.Binary:
                    ObjectToLoad = LoadFromBinaryFormat(ObjectToLoad, XMLFilePathName, isolatedStorageFolder);
                    break;
                case SerializedFormatType.Document:
                default:
                    ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName, isolatedStorageFolder);
                    break;
            }
            return ObjectToLoad;
        }
        #endregion Load(Object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat, IsolatedStorageFile isolatedStorageFolder) Method


        #region Load(Object ObjectToLoad, string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method opens an IsolatedStorageFileStream and loads
        /// the serialized object in XML format into the ObjectToLoad
        /// parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        /// <remarks>
        /// For additional information on using IsolatedStorage for object
        /// storage, review the help documentation for the IsolatedStorage
        /// classes.
        /// </remarks>
        public virtual object Load(object ObjectToLoad, string XMLFilePathName,
                                   System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            // Always uses the XML path, reading from the given store, or from a plain file when
            // the store is null.
            ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName, isolatedStorageFolder);
            return ObjectToLoad;
        }
        #endregion Load(Object ObjectToLoad, string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder) Method

        #region LoadFromBinaryFormat(Object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method opens a FileStream or an IsolatedStorageFileStream and
        /// loads them to the ObjectToLoad parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.  Should be
        /// passed as Nothing if not used for deserialization.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.
        /// If a local computer file is to be used, which can be opened via a 
        /// FileStream, pass this instance holder as Nothing.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Load() method and provides the functionality necessary
        /// for loading the serialized object via the
        /// BinaryFormatter class.
        /// If successful it returns the deserialized object, if
        /// unsuccessful, it returns Nothing in the ObjectLoaded property.
        /// </remarks>
        private object LoadFromBinaryFormat(object ObjectToLoad, 
                                            string XMLFilePathName,
                                            System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            //Open the file and using a formatter, deserialize the object!!
            System.IO.FileStream fileStream = null; //don't create yet

            // There is no catch here. A missing file or unreadable content reaches the caller
            // after the finally block has closed whatever was opened.
            try
            {  //create formatter and desrialize passed object type
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // IsolatedStorageFileStream derives from FileStream, which lets either stream fit
                // this one variable and the single close below. FileMode.Open throws
                // FileNotFoundException when the file is absent.
                if (isolatedStorageFolder == null)
                    fileStream = new System.IO.FileStream(XMLFilePathName, System.IO.FileMode.Open);
                else
                    fileStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(XMLFilePathName, System.IO.FileMode.Open, isolatedStorageFolder);

                //now deserialize and return the object
                ObjectToLoad = formatter.Deserialize(fileStream);
            }
            finally
            {
                // The stream is still null when the open itself failed, and then there is nothing
                // to close.
                if (fileStream != null)
                    fileStream.Close();
            }
            // Reached only when deserialization succeeded, so the value returned is the object
            // read from the stream.
            return ObjectToLoad;
        }
        #endregion LoadFromBinaryFormat(Object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method


        #region LoadFromDocumentFormat(Object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method opens a FileStream or an IsolatedStorageFileStream and
        /// loads the contents into the ObjectToLoad parameter.
        /// </summary>
        /// <param name="ObjectToLoad">
        /// An OUT parameter which holds the deserialized object.  Should be
        /// passed as Nothing if not used for deserialization.
        /// </param>
        /// <param name="XMLFilePathName">The path and file name for loading
        /// the serialized object from.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.  
        /// If a local computer file is to be used, which can be opened via a 
        /// TextReader, StreamReader, FileStream, then pass this instance holder as Nothing.</param>
        /// <returns>An object that contains the deserialized object.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Load() method and provides the functionality necessary
        /// for loading the serialized object via the
        /// XmlSerializer class.
        /// If successful it returns the deserialized object.
        /// </remarks>
        private object LoadFromDocumentFormat(object ObjectToLoad, string XMLFilePathName, 
                                              System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) 
        {
            // Declared outside the try so the finally block can close it even when a later step
            // throws.
            System.IO.TextReader textReader = null; //don't create reader just yet

            try
            {   //create document serializer/deserializer with object's type
                // A null argument throws NullReferenceException here, before any file is opened.
                Type objectType = ObjectToLoad.GetType();
                // The serializer is built from the runtime type, so the file's root element must
                // match that type's mapping. For example, Configuration expects a Configuration
                // root element.
                System.Xml.Serialization.XmlSerializer formatter = 
                    new System.Xml.Serialization.XmlSerializer(objectType);

                // StreamReader detects the encoding from a byte order mark and otherwise reads the
                // file as UTF-8.
                if(isolatedStorageFolder == null)
                    textReader = new System.IO.StreamReader(XMLFilePathName);
                else
                    textReader = new System.IO.StreamReader(
                        new System.IO.IsolatedStorage.IsolatedStorageFileStream(XMLFilePathName, 
                        System.IO.FileMode.Open, isolatedStorageFolder));

                //now deserialize and return the object
                ObjectToLoad = formatter.Deserialize(textReader);
            }
            finally
            {
                // Closing the reader also closes the isolated storage stream it wraps, so that
                // stream needs no separate close.
                if (textReader != null)
                    textReader.Close();
            }
            return ObjectToLoad;
        }
        #endregion LoadFromDocumentFormat(Object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method


        #region Save(Object ObjectToSave, string XMLFilePathName) Method
        /// <summary>
        /// This method saves the passed in object to the XMLFileName.
        /// </summary>
        /// <param name="ObjectToSave">The object holding the source information 
        /// for the serialization operation.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method.  Accepts an Object type as a parameter and uses
        /// the default XMLDocument serializer to persist the object.
        /// </remarks>
        public virtual bool Save(object ObjectToSave, string XMLFilePathName)
        {
            bool blnStatus = false;
            // Exceptions from the save propagate, so this returns true or throws. It never returns
            // false.
            blnStatus = SaveToDocumentFormat(ObjectToSave, XMLFilePathName, 
                                             null /* no isolatedStorageFolder */);
            return blnStatus;
        }
        #endregion Save(Object ObjectToSave, string XMLFilePathName) Method


        #region Save(Object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat) Method
        /// <summary>
        /// This method saves the passed in object to the XMLFileName
        /// as a serialized object document or file type via the passed in
        /// SerializedFormat.
        /// </summary>
        /// <param name="ObjectToSave">The object holding the source information
        /// for the serialization operation.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <param name="SerializedFormat">An option that specifies the 
        /// serialization engine to use.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method.  Accepts an Object type as a parameter and uses
        /// the default Document serializer to persist the object.
        /// </remarks>
        public virtual bool Save(object ObjectToSave, string XMLFilePathName,
                                 SerializedFormatType SerializedFormat)
        {
            bool blnStatus = false;
            // Any value other than Binary falls through to the XML path. As with the other
            // overloads, a failure throws rather than returning false.
            switch (SerializedFormat)
            {
                case SerializedFormatType.Binary:
                    blnStatus = SaveToBinaryFormat(ObjectToSave, XMLFilePathName,
                                                   null /* no isolatedStorageFolder */);
                    break;
                case SerializedFormatType.Document:
                default:
                    blnStatus = SaveToDocumentFormat(ObjectToSave, XMLFilePathName,
                                                     null /* no isolatedStorageFolder */);
                    break;
            }
            return blnStatus;
        }
        #endregion Save(Object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat) Method


        #region Save(Object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat, IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method saves the passed in object to the XMLFileName
        /// as a serialized object document or file type via the passed in
        /// SerializedFormat.
        /// </summary>
        /// <param name="ObjectToSave">The object holding the source information
        /// for the serialization operation.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <param name="SerializedFormat">An option that specifies the 
        /// serialization engine to use.</param>
        /// <param name="isolatedStorageFolder">An isolated storage folder reference
        /// that the save operation will be stored.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method.  
        /// </remarks>
        public virtual bool Save(object ObjectToSave, string XMLFilePathName,
                         SerializedFormatType SerializedFormat,
                         System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            bool blnStatus = false;
            // Same dispatch as above, but it writes into the given isolated storage store. A null
            // store means an ordinary file path.
            switch (SerializedFormat)
            {
                case SerializedFormatType.Binary:
                    blnStatus = SaveToBinaryFormat(ObjectToSave, XMLFilePathName, 
                                                   isolatedStorageFolder);
                    break;
                case SerializedFormatType.Document:
                default:
                    blnStatus = SaveToDocumentFormat(ObjectToSave, XMLFilePathName,
                                                     isolatedStorageFolder);
                    break;
            }
            return blnStatus;
        }
        #endregion Save(Object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat, IsolatedStorageFile isolatedStorageFolder) Method


        #region Save(Object ObjectToSave, string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method saves the passed in object to the XMLFileName
        /// as a serialized object document or file type via the passed in
        /// SerializedFormat.
        /// </summary>
        /// <param name="ObjectToSave">The object holding the source information
        /// for the serialization operation.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <param name="isolatedStorageFolder">An isolated storage folder reference
        /// that the save operation will be stored.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method.  
        /// </remarks>
        public virtual bool Save(object ObjectToSave, string XMLFilePathName,
                                 System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            bool blnStatus = false;
            // Always writes XML. A null store writes to an ordinary file path instead.
            blnStatus = SaveToDocumentFormat(ObjectToSave, XMLFilePathName, isolatedStorageFolder);
            return blnStatus;
        }
        #endregion Save(Object ObjectToSave, string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder) Method


        #region SaveToDocumentFormat(Object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        /// <summary>
        /// This method opens a FileStream or an IsolatedStorageFileStream and
        /// saves the passed in object as provided in the parameters.
        /// </summary>
        /// <param name="ObjectToSave">An Object to be saved.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method and provides the functionality necessary
        /// for saving the serialized object via the
        /// XmlSerializer class.
        /// </remarks>
        private bool SaveToDocumentFormat(object ObjectToSave, string XMLFilePathName,
                                          System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            // Declared outside the try so the finally block can close it even when serialization
            // throws.
            System.IO.TextWriter textWriter = null; //holds stream output
            bool blnStatus = false;

            try
            {
                // A null object throws NullReferenceException here, before any file is created or
                // truncated.
                Type objectType = ObjectToSave.GetType();
                System.Xml.Serialization.XmlSerializer formatter =
                    new System.Xml.Serialization.XmlSerializer(objectType);

                // StreamWriter on a path replaces an existing file's content and writes UTF-8.
                // FileMode.Create in the isolated storage branch likewise replaces any earlier
                // content.
                if (isolatedStorageFolder == null)
                    textWriter = new System.IO.StreamWriter(XMLFilePathName);
                else
                    textWriter = new System.IO.StreamWriter(
                        new System.IO.IsolatedStorage.IsolatedStorageFileStream(XMLFilePathName,
                        System.IO.FileMode.Create, isolatedStorageFolder));

                // If this throws partway through, the file keeps whatever was written before the
                // failure, and the exception reaches the caller.
                formatter.Serialize(textWriter, ObjectToSave);
                // Set only after Serialize returns without throwing.
                blnStatus = true;
            }
            finally
            {
                // Close flushes the buffered text. Without it the end of the document may never
                // reach the file.
                if (textWriter != null) //done, so close it!!
                    textWriter.Close();
            }
            return blnStatus;
        }
        #endregion SaveToDocumentFormat(Object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method


        #region SaveToBinaryFormat(Object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method
        /// <summary>
        /// This method opens a FileStream or an IsolatedStorageFileStream and
        /// saves the passed in object as provided in the parameters.
        /// </summary>
        /// <param name="ObjectToSave">An Object to be saved.</param>
        /// <param name="XMLFilePathName">The path and file name to save the 
        /// serialized object to.</param>
        /// <param name="isolatedStorageFolder">A IsolatedStorageFile instance to use.</param>
        /// <returns>True on successful save, False if not.</returns>
        /// <remarks>
        /// This method is used by overloaded versions of the 
        /// Save() method and provides the functionality necessary
        /// for saving the serialized object via the
        /// BinaryFormatter class.
        /// </remarks>
        private bool SaveToBinaryFormat(object ObjectToSave, string XMLFilePathName,
                                        System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
        {
            // Declared outside the try so the finally block can close it. An
            // IsolatedStorageFileStream also fits here because it derives from FileStream.
            System.IO.FileStream fileStream = null; //don't initialize yet
            bool blnStatus = false;

            try
            {
                // BinaryFormatter needs the object's type, and every object it references, to be
                // marked serializable. Otherwise Serialize throws SerializationException.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // FileMode.Create replaces an existing file's content, so no earlier bytes remain
                // after the new data.
                if (isolatedStorageFolder == null)
                    fileStream = new System.IO.FileStream(XMLFilePathName, System.IO.FileMode.Create);
                else
                    fileStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(XMLFilePathName, System.IO.FileMode.Create, isolatedStorageFolder);

                formatter.Serialize(fileStream, ObjectToSave);
                // Set only after Serialize returns without throwing.
                blnStatus = true;
            }
            finally
            {
                // The stream is null only when opening it failed, and then there is nothing to
                // close.
                if (fileStream != null)
                    fileStream.Close();
            }
            return blnStatus;
        }
        #endregion SaveToBinaryFormat(Object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder) Method

    }
    #endregion ObjectXMLSerializer Class


    #region SerializedFormatType Enum
    /// <summary>
    /// This enumeration provides the defined choice of serialization engines
    /// to use for loading and saving an object.
    /// </summary>
    /// <remarks>
    /// This enumeration is used as a parameter in the overloaded Load and Save
    /// methods of the ObjectXmlSerializer class.
    /// </remarks>
    public enum SerializedFormatType { Binary, Document }
    #endregion SerializedFormatType Enum
}
