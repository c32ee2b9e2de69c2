/*
 * Reads and writes single top-level properties of a JSON configuration file. Each call
 * deserializes the whole file into an ExpandoObject and treats it as a dictionary. A missing file
 * raises FileNotExistsException and a missing property raises PropertyNotExistsException; any
 * other failure, such as malformed JSON, is wrapped in GenericErrorException. Reading matches
 * property names case-insensitively, but writing uses the dictionary's exact-case key lookup, so a
 * differently cased name is treated as absent when writing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuaneNix.Daemon.DesktopExecution
{
    internal static class JsonConfigurationFileHelper
    {
        /// <summary>
        /// A value comes back as its ToString. A JSON 5 gives "5", true gives "True", and a JSON
        /// null gives null.
        /// </summary>
        public static async Task<string> GetProperyValueFromConfigurationfile(string configurationFileFullName, string properyName)
        {
            try
            {
                if (File.Exists(configurationFileFullName))
                {
                    byte[] buffer;

                    using (FileStream fStream = File.Open(configurationFileFullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // The whole file is read in one call into a buffer sized to its length.
                        buffer = new byte[fStream.Length];
                        await fStream.ReadAsync(buffer, 0, (int)fStream.Length).ConfigureAwait(false);
                    }

                    // Decoded as UTF-8, the encoding the writer below uses, without the byte-order
                    // mark that some editors put first.
                    string fileContent = Encoding.UTF8.GetString(buffer).TrimStart('\uFEFF');

                    // For an empty file, deserialization gives null and the Any call below throws,
                    // which ends up as GenericErrorException.
                    var converter = new ExpandoObjectConverter();
                    dynamic dynamicObject = JsonConvert.DeserializeObject<ExpandoObject>(fileContent, converter);
                    var dataDictionary = (IDictionary<string, object>)dynamicObject;

                    if (dataDictionary.Any(x => x.Key.Equals(properyName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // If two keys differ only by case, for example "Port" and "port",
                        // SingleOrDefault throws and the caller receives GenericErrorException.
                        var objectValue = dataDictionary.Where(x => x.Key.Equals(properyName, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Value).SingleOrDefault();

                        if (objectValue != null)
                        {
                            return objectValue.ToString();
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        throw new PropertyNotExistsException("La propiedad " + properyName + " no existe en el archivo de configuración (" + configurationFileFullName + ")");
                    }
                }
                else
                {
                    throw new FileNotExistsException("El archivo de configuración (" + configurationFileFullName + ") no existe.");
                }
            }
            catch (FileNotExistsException)
            {
                // The two specific exceptions are rethrown unchanged so that the general handler
                // below does not wrap them.
                throw;
            }
            catch (PropertyNotExistsException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GenericErrorException(ex);
            }
        }

        /// <summary>
        /// Rewrites the whole file with one property set. The value is always stored as a JSON
        /// string, so setting "5" writes "5" in quotes. The output is serialized without
        /// indentation.
        /// </summary>
        internal static void SetPropertyValueToConfigurationfile(string configurationFileFullName, string properyName, string value, bool mustCreatePropertyIfNotExists = false)
        {
            try
            {
                if (File.Exists(configurationFileFullName))
                {
                    string fileContent = File.ReadAllText(configurationFileFullName);

                    var converter = new ExpandoObjectConverter();
                    dynamic dynamicObject = JsonConvert.DeserializeObject<ExpandoObject>(fileContent, converter);
                    var dataDictionary = (IDictionary<string, object>)dynamicObject;

                    // An exact-case match is needed here. Writing "port" into a file that holds
                    // "Port" either throws or, when creation is allowed, adds a second key.
                    if (dataDictionary.ContainsKey(properyName))
                    {
                        dataDictionary[properyName] = value;
                    }
                    else
                    {
                        if (mustCreatePropertyIfNotExists)
                        {
                            dataDictionary.Add(properyName, value);
                        }
                        else
                        {
                            throw new PropertyNotExistsException("La propiedad " + properyName + " no existe en el archivo de configuración (" + configurationFileFullName + ") y la opción crear si no existe no está activada");
                        }
                    }

                    string textToWrite = JsonConvert.SerializeObject(dataDictionary);
                    // The file is replaced by the re-serialized document, so any formatting in the
                    // original file is lost.
                    File.WriteAllText(configurationFileFullName, textToWrite);
                }
                else
                {
                    throw new FileNotExistsException("El archivo de configuración (" + configurationFileFullName + ") no existe.");
                }
            }
            catch (FileNotExistsException)
            {
                throw;
            }
            catch (PropertyNotExistsException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GenericErrorException(ex);
            }
        }
    }
}
