/*
 * Reads a JSON reply, either fetched by HTTP GET from a URL or passed in as a string, and flattens
 * it into a dictionary of string keys and string values. All three methods run the same steps:
 * deserialize with IxlaVelMiniJSON, look under app.result for an "error" or "data" object, join
 * list values with "##", and fall back to the top-level object when there is no "app" key. The two
 * GetData overloads differ only in the request timeout, a fixed 60000 ms or the caller's value,
 * and both turn any exception into a one-entry dictionary keyed "message". PostData makes no
 * request and has no catch, so its exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IxlaVelMiniJSON;

namespace JsonServiceParser
{
    /// <summary>
    /// This class is for reading data from service urls.
    /// Contains methods for reading and parsing the json output.
    /// </summary>
    public class ServiceResult
    {
        /// <summary>
        /// Method to get parsed data from a service url.
        /// </summary>
        /// <param name="serviceUrl">Service url for json parsing.</param>
        /// <returns>Key and value pair.</returns>
        public static IDictionary<string, string> GetData(string serviceUrl)
        {
            // The catch below covers every step, including the request, the casts and the final
            // copy, so a timeout, an HTTP error status or an unexpected JSON shape all come back
            // as a dictionary rather than an exception.
            try
            {
                //Creating a request using the given client.
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(serviceUrl);
                // HttpWebRequest.Timeout is in milliseconds, so 60000 gives the service 60 seconds
                // to respond before GetResponse throws a WebException.
                webRequest.Timeout = 60000;
                // GetResponse throws a WebException for a timeout or a non-success status code,
                // which lands in the catch below.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

                //Reading json response.
                Stream dataStream = webResponse.GetResponseStream();
                // The body is read as UTF-8; the response's declared charset is not consulted, and
                // ReadToEnd pulls the whole reply into one string before parsing.
                StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);

                //Deserialising the result to a dictionary.
                IDictionary resultValues = (IDictionary)IxlaVelMiniJSON.Json.Deserialize(reader.ReadToEnd());
                // The whole body has already been read by ReadToEnd, so closing the response here
                // does not cut off the parsing.
                webResponse.Close();
                reader.Close();

                // Stays null unless a branch below assigns it; if "app" lacks "result", or
                // "result" holds neither "data" nor "error", the final foreach gets null and
                // throws, and the catch reports that as a "message" entry.
                IDictionary resultDictionary = null;
                //Key and value pair to store the parsing out.
                Dictionary<string, string> finalStringDictionary = new Dictionary<string, string>();

                //Processing the result from the service.
                if (resultValues.Contains("app"))
                {
                    // Each cast assumes the nested value is a JSON object; any other shape throws
                    // InvalidCastException, also caught below.
                    IDictionary appResultvalues = (IDictionary)resultValues["app"];
                    if (appResultvalues.Contains("result"))
                    {
                        IDictionary resultValueDictionary = (IDictionary)appResultvalues["result"];
                        if (resultValueDictionary.Contains("data"))
                        {
                            // A string-to-string Dictionary used through the non-generic
                            // IDictionary, so Add throws if a key or value is not a string.
                            IDictionary dataResultDictionary = new Dictionary<string, string>();
                            foreach (DictionaryEntry entry in (IDictionary)resultValueDictionary["data"])
                            {
                                // Only a value whose run-time type name is exactly List<object>
                                // counts as a list; a null value fails the ?. comparison and goes
                                // to the else branch.
                                if (entry.Value?.GetType().ToString() == "System.Collections.Generic.List`1[System.Object]")
                                {
                                    List<object> listOfText = (List<object>)entry.Value;
                                    string resultText = string.Empty;
                                    foreach (object item in listOfText)
                                    {
                                        // Each item is followed by "##"; for ["red","blue"] the
                                        // text builds as "red##blue##".
                                        resultText = resultText + Convert.ToString(item) + "##";
                                    }
                                    // Trimming removes every leading and trailing '#', so
                                    // "red##blue##" becomes "red##blue", but a first item starting
                                    // with '#' or a last item ending with it also loses those
                                    // characters, and an empty list gives "".
                                    dataResultDictionary.Add(entry.Key,resultText.TrimStart('#').TrimEnd('#'));

                                }
                                else
                                {
                                    // Scalars become text through Convert.ToString; a null value
                                    // becomes an empty string.
                                    dataResultDictionary.Add(entry.Key, Convert.ToString(entry.Value));
                                }
                            }
                            resultDictionary = dataResultDictionary;
                        }
                        // Checked after "data", so when both keys are present the "error" object
                        // replaces the data just built.
                        if (resultValueDictionary.Contains("error"))
                        {
                            // The error object's values are not list-joined; they go straight to
                            // the final copy loop.
                            resultDictionary = (IDictionary)resultValueDictionary["error"];

                        }
                    }
                }
                else
                {
                    // Without an "app" key the top-level object itself is returned, each value
                    // turned into text by the loop below with no list joining.
                    resultDictionary = resultValues;
                }

                //Transferring all values in the dictionary to key value pair.
                foreach (DictionaryEntry dictionaryEntry in resultDictionary)
                {
                    // A nested object or list value is rendered by Convert.ToString here rather
                    // than expanded.
                    finalStringDictionary.Add(dictionaryEntry.Key.ToString(), Convert.ToString(dictionaryEntry.Value));
                }
                return finalStringDictionary;
            }
            catch (Exception exception)
            {
                // A caller sees only the exception text under "message", which cannot be told
                // apart from a service reply that itself has a single "message" key.
                Dictionary<string, string> exceptionDictionary = new Dictionary<string, string>();
                exceptionDictionary.Add("message", exception.Message);
                return exceptionDictionary;
            }
        }

        /// <summary>
        /// Method to get parsed data from a service url.
        /// </summary>
        /// <param name="serviceUrl">Service url for json parsing.</param>
        /// <param name="timeout">Time out for accessing service url.</param>
        /// <returns>Key and value pair.</returns>
        public static IDictionary<string, string> GetData(string serviceUrl, int timeout)
        {
            // Same steps as the single-argument overload; only the timeout comes from the caller.
            try
            {
                //Creating a request using the given client.
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(serviceUrl);
                // The caller's value is in milliseconds; Timeout.Infinite (-1) disables it and
                // other negative values throw ArgumentOutOfRangeException, which the catch turns
                // into a "message" entry.
                webRequest.Timeout = timeout;
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                //Reading json response.
                Stream dataStream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);

                //Deserialising the result to a dictionary.
                IDictionary resultValues = (IDictionary)IxlaVelMiniJSON.Json.Deserialize(reader.ReadToEnd());
                webResponse.Close();
                reader.Close();
                // As in the other overload, a null left here after the branches makes the final
                // loop throw into the catch.
                IDictionary resultDictionary = null;
                //Key and value pair to store the parsing out.
                Dictionary<string, string> finalStringDictionary = new Dictionary<string, string>();

                //Processing the result from the service.
                if (resultValues.Contains("app"))
                {
                    IDictionary appResultvalues = (IDictionary)resultValues["app"];
                    if (appResultvalues.Contains("result"))
                    {
                        IDictionary resultValueDictionary = (IDictionary)appResultvalues["result"];
                        if (resultValueDictionary.Contains("data"))
                        {
                            IDictionary dataResultDictionary = new Dictionary<string, string>();
                            foreach (DictionaryEntry entry in (IDictionary)resultValueDictionary["data"])
                            {
                                if (entry.Value?.GetType().ToString() == "System.Collections.Generic.List`1[System.Object]")
                                {

                                    List<object> listOfText = (List<object>)entry.Value;
                                    string resultText = string.Empty;
                                    foreach (object item in listOfText)
                                    {
                                        resultText = resultText + Convert.ToString(item) + "##";
                                    }
                                    // Same "##" joining and '#' trimming as above, so ["a","b"] is
                                    // stored as "a##b".
                                    dataResultDictionary.Add(entry.Key, resultText.TrimStart('#').TrimEnd('#'));

                                }
                                else
                                {
                                    dataResultDictionary.Add(entry.Key, Convert.ToString(entry.Value));
                                }
                            }
                            resultDictionary = dataResultDictionary;
                        }
                        // "error" overrides "data" here too when both are present.
                        if (resultValueDictionary.Contains("error"))
                        {
                            resultDictionary = (IDictionary)resultValueDictionary["error"];

                        }
                    }
                }
                else
                {
                    resultDictionary = resultValues;
                }

                //Transferring all values in the dictionary to key value pair.
                foreach (DictionaryEntry dictionaryEntry in resultDictionary)
                {
                    finalStringDictionary.Add(dictionaryEntry.Key.ToString(), Convert.ToString(dictionaryEntry.Value));
                }
                return finalStringDictionary;
            }
            catch (Exception exception)
            {
                // Any failure, including a timeout at the caller's value, is reported only through
                // this "message" entry.
                Dictionary<string, string> exceptionDictionary = new Dictionary<string, string>();
                exceptionDictionary.Add("message", exception.Message);
                return exceptionDictionary;
            }
        }

        /// <summary>
        /// Method to parse a json result.
        /// </summary>
        /// <param name="json">Json string.</param>
        /// <returns>Parsed data in key value format.</returns>
        public static IDictionary<string, string> PostData(string json)
        {

            //Deserialising the result to a dictionary.
            IDictionary resultValues = (IDictionary)IxlaVelMiniJSON.Json.Deserialize(json);

            // No catch exists here, so a null left after the branches, a failed cast or a
            // non-string key propagates to the caller as an exception instead of a "message"
            // entry.
            IDictionary resultDictionary = null;
            //Key and value pair to store the parsing out.
            Dictionary<string, string> finalStringDictionary = new Dictionary<string, string>();

            //Processing the result from the service.
            if (resultValues.Contains("app"))
            {
                IDictionary appResultvalues = (IDictionary)resultValues["app"];
                if (appResultvalues.Contains("result"))
                {
                    IDictionary resultValueDictionary = (IDictionary)appResultvalues["result"];
                    if (resultValueDictionary.Contains("data"))
                    {
                        IDictionary dataResultDictionary = new Dictionary<string, string>();
                        foreach (DictionaryEntry entry in (IDictionary)resultValueDictionary["data"])
                        {
                            // For {"app":{"result":{"data":{"tags":["a","b"],"n":5}}}} this yields
                            // tags = "a##b" and n = "5".
                            if (entry.Value?.GetType().ToString() == "System.Collections.Generic.List`1[System.Object]")
                            {
                                List<object> listOfText = (List<object>)entry.Value;
                                string resultText = string.Empty;
                                foreach (object item in listOfText)
                                {
                                    resultText = resultText + Convert.ToString(item) + "##";
                                }
                                dataResultDictionary.Add(entry.Key, resultText.TrimStart('#').TrimEnd('#'));

                            }
                            else
                            {
                                dataResultDictionary.Add(entry.Key, Convert.ToString(entry.Value));
                            }
                        }
                        resultDictionary = dataResultDictionary;
                    }
                    if (resultValueDictionary.Contains("error"))
                    {
                        // As in GetData, an "error" object replaces any data already collected.
                        resultDictionary = (IDictionary)resultValueDictionary["error"];

                    }
                }
            }
            else
            {
                // A reply without "app" passes through unchanged apart from the string conversion
                // below.
                resultDictionary = resultValues;
            }

            //Transferring all values in the dictionary to key value pair.
            foreach (DictionaryEntry dictionaryEntry in resultDictionary)
            {
                finalStringDictionary.Add(dictionaryEntry.Key.ToString(), Convert.ToString(dictionaryEntry.Value));
            }
            // A new dictionary is built on each call, so callers may modify it freely.
            return finalStringDictionary;
        }
    }
}
