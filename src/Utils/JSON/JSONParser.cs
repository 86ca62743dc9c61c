/*
 * Turns JSON text into JSONObject instances and object arrays in two separate ways. Parse2 and the
 * public ParseArray run one StringTokenizer through the mutually recursive readObject and
 * readArray, which consume tokens strictly in order, build values as they go and report each
 * nested object through an optional ReportProgressDelegate. Parse instead uses splitParts to cut
 * the top-level object into raw key and value strings and hands them to JSONObject.AddItem. The
 * internal ParseArray and addItemToList split bracket-free array text into items, sending objects
 * to Parse and nested arrays back to ParseArray. The two file helpers read the whole file and pass
 * the text to Parse2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Quaretix.InShop.Utils.JSON
{
    /// <summary>
    /// Třída pro categorizaci odřádkovaného textu na jednotlivé objekty
    /// a zpracování textové struktury do hierarchie typů
    /// </summary>
    public static class JSONParser
    {

        #region Public delegates

        /// <summary>
        /// Signatura metody, která se volá pro oznámení o průběhu zpracování.
        /// </summary>
        /// <param name="path">Relativní cesta zpracovávaného objektu (ex.: /ObjectName/[]/Property)</param>
        /// <param name="parsedObject">Pokud se jedná o JSONObject, tak se vrací reference na právě zpracovaný objekt, jinak se vrací null</param>
        /// <param name="index">Pokud je objekt v poli (index > -1), tak je uveden index, jinak je zde uvedena hodnota -1</param>
        public delegate void ReportProgressDelegate(string path, JSONObject parsedObject, int index);

        #endregion


        /// <summary>
        /// Parses a value from a file with a given name.
        /// If the file does not exist, returns null.
        /// </summary>
        /// <param name="filePath">A relative or full path to an existing file.</param>
        /// <returns>A <see cref="JSONObject"/> parsed from the file or null if the file doesn't exist.</returns>
        public static JSONObject ParseFromFile(string filePath)
        {
            // A missing file gives null rather than an exception; only an existing file is read
            // and parsed.
            if (File.Exists(filePath))
            {
                string sFile = string.Empty;
                // Read errors are swallowed, so sFile stays empty and Parse2 then throws
                // ArgumentException instead of this method returning null.
                try
                {
                    sFile = File.ReadAllText(filePath);
                }
                catch { }
                // Uses the token-based parser with no progress callback.
                return Parse2(sFile);

            }
            else
                return null;
        }

        /// <summary>
        /// Parses a value from a file with a given name asynchronnously.
        /// If the file does not exist, returns null.
        /// </summary>
        /// <param name="filePath">A relative or full path to an existing file.</param>
        /// <returns>A <see cref="JSONObject"/> parsed from the file or null if the file doesn't exist.</returns>
        public static async Task<JSONObject> ParseFromFileAsync(string filePath)
        {
            // Same contract as ParseFromFile: null only when the file is absent.
            if (File.Exists(filePath))
            {
                string sFile = string.Empty;
                // Any failure while opening or reading is swallowed, leaving sFile empty, so the
                // Parse2 call below throws ArgumentException.
                try
                {
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            // The file is read to its end before parsing; the streams are disposed
                            // before Parse2 runs.
                            sFile = await sr.ReadToEndAsync();
                        }
                    }
                }
                catch { }
                // Parsing itself runs synchronously on the text just read.
                return Parse2(sFile);
            }
            else
                return null;
        }

        /// <summary>
        /// Parses the json from text.
        /// </summary>
        /// <param name="jsonText">The json text.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">jsonText cannot be empty</exception>
        /// <exception cref="JSONParseException"></exception>
        public static JSONObject Parse(string jsonText)
        {
            // Null, empty and whitespace-only input are all rejected with the same message.
            if (string.IsNullOrEmpty(jsonText) || string.IsNullOrEmpty(jsonText.Trim())) throw new ArgumentException("jsonText cannot be empty");
            jsonText = jsonText.Trim();
            // After trimming, the text must be one object; for example "[1]" or "{\"a\":1" throws
            // JSONParseException.
            if (!jsonText.StartsWith("{") || !jsonText.EndsWith("}")) throw new JSONParseException("Opening or closing bracket missing");
            // Both outer braces are removed here, so splitParts sees only the property list, e.g.
            // "\"a\":1,\"b\":2".
            string content = jsonText.Substring(1, jsonText.Length - 2).Trim();

            // Each value is still raw text; a nested object or array arrives as its whole
            // bracketed text.
            List<KeyValuePair<string, string>> parts = splitParts(content);

            JSONObject result = new JSONObject();

            foreach (KeyValuePair<string, string> part in parts)
            {
                // Keys come with their surrounding quotes removed, but values are passed
                // unconverted; turning them into typed values is left to JSONObject.AddItem.
                result.AddItem(part.Key, part.Value);
            }
            return result;
        }

        /// <summary>
        /// Parses the json from text.
        /// </summary>
        /// <param name="jsonText">The json text.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">jsonText cannot be empty</exception>
        /// <exception cref="JSONParseException"></exception>
        public static JSONObject Parse2(string jsonText)
        {
            // Equivalent to Parse2 with progress reporting switched off.
            return Parse2(jsonText, null);
        }

        /// <summary>
        /// Parses the json from text.
        /// </summary>
        /// <param name="jsonText">The json text.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">jsonText cannot be empty</exception>
        /// <exception cref="JSONParseException"></exception>
        public static JSONObject Parse2(string jsonText, ReportProgressDelegate onProgress)
        {
            // Same validation as Parse, so empty or whitespace-only text throws ArgumentException.
            if (string.IsNullOrEmpty(jsonText) || string.IsNullOrEmpty(jsonText.Trim())) throw new ArgumentException("jsonText cannot be empty");
            jsonText = jsonText.Trim();
            if (!jsonText.StartsWith("{") || !jsonText.EndsWith("}")) throw new JSONParseException("Opening or closing bracket missing");
            // Only the opening brace is cut off; the closing brace stays in the text so readObject
            // receives it as the '}' token that ends the top-level object. The EndsWith check
            // above guarantees that token exists.
            string content = jsonText.Substring(1).Trim();
            // Structural characters are configured as separate symbol tokens and whitespace is
            // skipped, which readObject and readArray rely on when they switch on token.Value[0].
            StringTokenizer tokenizer = new StringTokenizer(content);
            tokenizer.QuoteString = true;
            tokenizer.SymbolChars = new char[] { ',', '{', '}', '[', ']', ':' };
            tokenizer.IgnoreWhiteSpace = true;
            tokenizer.IgnoreEscapeQuotationInQuoteString = true;
            // readObject starts just after the opening brace with an empty parent path, so
            // top-level properties get paths such as "/name". The top-level object itself is never
            // passed to onProgress; only objects nested inside it are.
            JSONObject result = readObject(tokenizer, string.Empty, onProgress);

            return result;
        }

        /// <summary>
        /// Parses the array.
        /// </summary>
        /// <param name="jsonText">The json text.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">jsonText cannot be empty</exception>
        /// <exception cref="JSONParseException"></exception>
        public static Array ParseArray(string jsonText, ReportProgressDelegate onProgress)
        {
            // Array counterpart of Parse2: validation, tokenizer setup and recursion match, but
            // the root must be '[' ... ']'.
            if (string.IsNullOrEmpty(jsonText) || string.IsNullOrEmpty(jsonText.Trim())) throw new ArgumentException("jsonText cannot be empty");
            jsonText = jsonText.Trim();
            if (!jsonText.StartsWith("[") || !jsonText.EndsWith("]")) throw new JSONParseException("Opening or closing bracket missing");
            // The trailing ']' is kept so readArray sees it as the symbol that closes the root
            // array.
            string content = jsonText.Substring(1).Trim();
            StringTokenizer tokenizer = new StringTokenizer(content);
            tokenizer.QuoteString = true;
            tokenizer.SymbolChars = new char[] { ',', '{', '}', '[', ']', ':' };
            tokenizer.IgnoreWhiteSpace = true;
            tokenizer.IgnoreEscapeQuotationInQuoteString = true;
            // The result is the object[] built by readArray, typed as Array; objects inside it are
            // reported with their element index.
            Array result = readArray(tokenizer, string.Empty, onProgress);

            return result;
        }

        /// <summary>
        /// Splits the text to the individual parts.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        private static List<KeyValuePair<string, string>> splitParts(string text)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            StringTokenizer tokenizer = new StringTokenizer(text);
            tokenizer.QuoteString = true;
            tokenizer.SymbolChars = new char[] { ',', '{', '}', '[', ']', ':' };
            tokenizer.IgnoreWhiteSpace = true;
            tokenizer.IgnoreEscapeQuotationInQuoteString = true;
            // inKey and inValue switch on ':' and ','; inObject and inArray, with their depth
            // counters, make a nested value be copied whole so that its inner commas and colons do
            // not end the current pair.
            bool inObject = false;
            int objectCounter = 0;
            bool inArray = false;
            int arrayCounter = 0;
            bool inQuotation = false;
            Token token;
            bool inKey = true;
            bool inValue = false;
            KeyValuePair<string, string> cpl;
            string currentKey = string.Empty;
            StringBuilder sbValue = new StringBuilder();
            // The loop ends on EOF or when the tokenizer returns null; the last pair has no
            // trailing comma and is stored after the loop.
            while ((token = tokenizer.Next()) != null)
            {
                if (token.Kind == TokenKind.EOF)
                {
                    break;
                }

                // Value mode: tokens belong to the value of currentKey until a top-level ',' is
                // reached.
                if (inValue)
                {
                    // Inside a nested object every token is copied verbatim and braces are
                    // counted; for "{\"y\":{\"z\":1}}" the counter goes 1, 2, 1, 0, and capture
                    // ends at zero.
                    if (inObject)
                    {
                        sbValue.Append(token.Value);
                        if (token.Kind == TokenKind.Symbol)
                        {
                            if (token.Value == "}")
                            {
                                objectCounter--;
                                // Once depth returns to zero, following tokens such as the ','
                                // after the object are handled in plain value mode again.
                                if (objectCounter == 0)
                                {
                                    inObject = false;
                                }
                            }
                            else if (token.Value == "{")
                            {
                                objectCounter++;
                            }
                        }
                    }
                    else if (inArray)
                    {
                        // Nested arrays are captured the same way, counting '[' and ']' instead of
                        // braces.
                        sbValue.Append(token.Value);
                        if (token.Kind == TokenKind.Symbol)
                        {
                            if (token.Value == "]")
                            {
                                arrayCounter--;
                                if (arrayCounter == 0)
                                {
                                    inArray = false;
                                }
                            }
                            else if (token.Value == "[")
                            {
                                arrayCounter++;
                            }
                        }
                    }
                    else if (inQuotation)
                    {
                        if (token.Value == "'")
                        {
                            sbValue.Append("\"");
                            inQuotation = false;
                        }
                        else
                        {
                            sbValue.Append(token.Value);
                        }
                    }
                    else
                    {
                        // Plain value mode: only '{', '[' and ',' are acted on, so other symbols
                        // such as ':' or ']' are dropped here; non-symbol tokens are appended,
                        // except whitespace or line ends before the value has started.
                        if (token.Kind == TokenKind.Symbol)
                        {
                            switch (token.Value[0])
                            {
                                case '{':
                                    // A brace may only open a value; text already collected before
                                    // it, as in "abc{", makes the value invalid and throws.
                                    if (sbValue.Length > 0)
                                        throw new JSONParseException("Invalid char '{' in value " + sbValue.ToString() + " of property " + currentKey);
                                    sbValue = new StringBuilder("{");
                                    inObject = true;
                                    objectCounter = 1;
                                    break;
                                case '[':
                                    // Same rule for '[': an array must be the whole value, not
                                    // follow other text.
                                    if (sbValue.Length > 0)
                                        throw new JSONParseException("Invalid char '[' in value " + sbValue.ToString() + " of property " + currentKey);
                                    sbValue = new StringBuilder("[");
                                    inArray = true;
                                    arrayCounter = 1;
                                    break;
                                // A top-level comma closes the pair: surrounding double quotes are
                                // removed from the key, the value text is stored as read, and both
                                // buffers are cleared for the next key.
                                case ',':
                                    inValue = false;
                                    inKey = true;
                                    if (currentKey != null && currentKey.StartsWith("\"") && currentKey.EndsWith("\""))
                                        currentKey = currentKey.Substring(1, currentKey.Length - 2);
                                    cpl = new KeyValuePair<string, string>(currentKey, sbValue.ToString());
                                    result.Add(cpl);
                                    currentKey = string.Empty;
                                    sbValue = new StringBuilder();
                                    break;
                            }
                        }
                        else if (sbValue.Length > 0 || token.Kind != TokenKind.WhiteSpace && token.Kind != TokenKind.EOL)
                            sbValue.Append(token.Value);
                    }
                }
                else
                {

                    // Key mode: line ends are skipped, and everything up to ':' is collected as
                    // the key.
                    if (token.Kind == TokenKind.EOL)
                    {
                        continue;
                    }
                    // Any token other than ':' is appended to the key, including symbols, so the
                    // key is exactly the text before the colon.
                    if (token.Kind == TokenKind.Symbol)
                    {
                        if (token.Value == ":")
                        {
                            // The colon switches to value mode and starts a fresh value buffer.
                            inKey = false;
                            inValue = true;
                            sbValue = new StringBuilder();
                        }
                        else
                            currentKey += token.Value;
                    }
                    else
                        currentKey += token.Value;

                }
            }
            // Stores the final pair, which has no comma after it; when the content is empty no key
            // was collected, so the list stays empty.
            if (!string.IsNullOrEmpty(currentKey))
            {
                if (currentKey != null && currentKey.StartsWith("\"") && currentKey.EndsWith("\""))
                    currentKey = currentKey.Substring(1, currentKey.Length - 2);
                cpl = new KeyValuePair<string, string>(currentKey, sbValue.ToString());
                result.Add(cpl);

            }
            // Pairs come back in source order; a repeated key produces a second pair.
            return result;
        }


        /// <summary>
        /// Reads the object.
        /// </summary>
        /// <param name="tokenizer">The tokenizer.</param>
        /// <param name="parentPath">The parent path.</param>
        /// <param name="onProgress">Metoda, která se zsvolaná při zpracování objektu</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException">
        /// Neočekávaný konec textu, chybí '}'. Řádek: " + token.Line + ", sloupec: " + token.Column
        /// or
        /// Neočekávaný znak ',', chybí hodnota vlastnosti " + key + ". Řádek: " + token.Line + ", sloupec: " + token.Column
        /// or
        /// Neočekávaný konec objektu, chybí hodnota vlastnosti " + key + ". Řádek: " + token.Line + ", sloupec: " + token.Column
        /// or
        /// Neočekávaný konec objektu
        /// or
        /// Neočekávaný znak '" + token.Value + "', na řádku " + token.Line + ", sloupec: " + token.Column + ". Je očekáván identifikátor v uvozovkách."
        /// or
        /// Neočekávaný text '" + token.Value + "', na řádku " + token.Line + ", sloupec: " + token.Column + ". Je očekáván identifikátor v uvozovkách."
        /// </exception>
        private static JSONObject readObject(StringTokenizer tokenizer, string parentPath, ReportProgressDelegate onProgress)
        {
            bool inString = false;
            int quoteCount = 0;

            bool isInObj = false;
            int paCountObj = 0;
            bool isInArr = false;

            Token token = null;

            // Key part and value part alternate on ':' and ','; value holds an already parsed
            // object, array or string, while currentValue collects bare text such as 42 or true
            // for JSONObject.CastValue.
            bool currentlyKeyPart = true;
            bool currentlyValuePart = false;
            string key = string.Empty;
            string currentValue = string.Empty;
            JSONObject jsonObject = null;

            // Properties are kept in the order read; a repeated key produces a second entry in
            // this list.
            List<KeyValuePair<string, object>> parsedItems = new List<KeyValuePair<string, object>>();

            object value = null;
            bool isValueReady = false;
            bool closing = false;
            // The tokenizer is shared with the caller, so when this returns it sits just past this
            // object's '}', letting the caller continue with the next token.
            while (!closing && (token = tokenizer.Next()) != null)
            {
                // An EOF token before the closing '}' means the object was never closed; the error
                // gives the token's line and column.
                if (token.Kind == TokenKind.EOF)
                {
                    throw new FormatException("Neočekávaný konec textu, chybí '}'. Řádek: " + token.Line + ", sloupec: " + token.Column);
                }
                if (currentlyValuePart)
                {
                    if (inString)
                    {
                        if (token.Value == "'")
                        {
                            value += "\"";
                            inString = false;
                        }
                        else
                        {
                            currentValue += token.Value;
                            isValueReady = true;
                        }

                    }
                    else
                    {


                        // Value part outside strings: the token kind decides whether a nested
                        // value starts, the property ends, or bare text is collected.
                        switch (token.Kind)
                        {
                            case TokenKind.Symbol:
                                switch (token.Value[0])
                                {
                                    // The child path is the parent path plus the key without
                                    // quotes, e.g. "/a" and "\"b\"" give "/a/b". The recursive
                                    // call consumes up to the matching '}', and progress is raised
                                    // only afterwards, so inner objects are reported before the
                                    // objects that contain them.
                                    case '{':
                                        string objectPath = parentPath + "/" + key.Trim('"');
                                        JSONObject obj = readObject(tokenizer, objectPath, onProgress);
                                        value = obj;
                                        RaiseOnProgress(objectPath, obj, -1, onProgress);
                                        currentValue = "JSONObject";
                                        break;
                                    // Arrays themselves are not reported; readArray reports the
                                    // objects inside them.
                                    case '[':
                                        string arrayPath = parentPath + "/" + key.Trim('"');
                                        value = readArray(tokenizer, arrayPath, onProgress);
                                        currentValue = string.Empty;
                                        break;
                                    // A '}' right after a value ends the loop; the pending
                                    // property is stored after the loop, not here.
                                    case '}':
                                        //closing of object
                                        closing = true;
                                        break;
                                    // A ',' ends the current property and switches back to reading
                                    // a key.
                                    case ',':
                                        //closing of property
                                        currentlyValuePart = false;
                                        currentlyKeyPart = true;
                                        if ((key != null) && key.StartsWith("\"") && key.EndsWith("\""))
                                            key = key.Substring(1, key.Length - 2);

                                        // Quoted strings and nested values are already in value;
                                        // bare text is converted with CastValue; with nothing at
                                        // all, as in "\"a\":,", a FormatException is thrown.
                                        if (!isValueReady && value == null)
                                        {
                                            if (!string.IsNullOrEmpty(currentValue))
                                                value = JSONObject.CastValue(currentValue);
                                            else
                                                throw new FormatException("Neočekávaný znak ',', chybí hodnota vlastnosti " + key + ". Řádek: " + token.Line + ", sloupec: " + token.Column);
                                        }
                                        KeyValuePair<string, object> item = new KeyValuePair<string, object>(key, value);
                                        parsedItems.Add(item);
                                        key = string.Empty;
                                        // value becomes an empty string here, but the next ':'
                                        // resets it to null before a new value is read.
                                        value = string.Empty;
                                        break;
                                }
                                break;
                            // Surrounding double quotes are removed and escape sequences resolved
                            // by UnescapeCharacters before the string is taken as the value.
                            case TokenKind.QuotedString:
                                currentValue = token.Value;
                                if (!string.IsNullOrEmpty(currentValue) && currentValue.StartsWith("\"") && currentValue.EndsWith("\""))
                                    currentValue = currentValue.Substring(1, currentValue.Length - 2);
                                currentValue = JSONObject.UnescapeCharacters(currentValue);
                                value = currentValue;
                                isValueReady = true;
                                break;
                            // Line ends inside a value are skipped; this continue moves the while
                            // loop on to the next token.
                            case TokenKind.EOL:
                                continue;
                            // Bare tokens are concatenated into currentValue and converted only
                            // once the property ends.
                            default:
                                currentValue += token.Value;
                                break;
                        }
                    }
                }
                else
                {

                    // Key part: only a quoted key, ':' or '}' is accepted; whitespace and line
                    // ends are skipped.
                    if (token.Kind == TokenKind.Symbol)
                    {
                        if (token.Value == ":")
                        {
                            currentlyKeyPart = false;
                            currentlyValuePart = true;
                            currentValue = string.Empty;
                            value = null;
                            isValueReady = false;
                        }
                        else if (token.Value == "}")
                        {
                            // A '}' where a key is expected ends the object with nothing pending,
                            // which covers "{}" and a trailing comma as in "{\"a\":1,}"; clearing
                            // the key stops the after-loop block from adding anything, and break
                            // leaves the while loop at once.
                            key = string.Empty;
                            break;
                        }
                        else
                        {
                            // Any other symbol, such as a second ',' or a '[', where a key is
                            // expected makes the object invalid.
                            throw new FormatException("Neočekávaný znak '" + token.Value + "', na řádku " + token.Line + ", sloupec: " + token.Column + ". Je očekáván identifikátor v uvozovkách.");
                        }
                    }
                    else
                    {
                        // Bare, unquoted text as a key is rejected below, so keys must arrive as
                        // quoted string tokens.
                        if (token.Kind == TokenKind.WhiteSpace || token.Kind == TokenKind.EOL)
                        {
                            continue;
                        }
                        else if (token.Kind == TokenKind.QuotedString)
                            key = token.Value;
                        else
                            throw new FormatException("Neočekávaný text '" + token.Value + "', na řádku " + token.Line + ", sloupec: " + token.Column + ". Je očekáván identifikátor v uvozovkách.");
                    }
                }
            }
            // Stores the property ended by '}' or by the tokenizer running out; for "{\"a\":1}"
            // the text "1" is still in currentValue and becomes ("a", CastValue("1")).
            if (!string.IsNullOrEmpty(key))
            {
                if (key != null && key.StartsWith("\"") && key.EndsWith("\""))
                    key = key.Substring(1, key.Length - 2);
                if (!isValueReady && value == null)
                {
                    // With neither a parsed value nor bare text, the property has no value; the
                    // error gives the last token's position when there is one.
                    if (!string.IsNullOrEmpty(currentValue))
                        value = JSONObject.CastValue(currentValue);
                    else
                    {
                        //kontrola, jestli nedoslo k chybe syntaxe na konci parsovani retezce - missing '}'
                        if (token != null)
                            throw new FormatException("Neočekávaný konec objektu, chybí hodnota vlastnosti " + key + ". Řádek: " + token.Line + ", sloupec: " + token.Column);
                        else
                            throw new FormatException("Neočekávaný konec objektu");
                    }
                }
                KeyValuePair<string, object> item = new KeyValuePair<string, object>(key, value);
                parsedItems.Add(item);

            }
            // The finished pairs become the JSONObject returned to the caller, or stored as a
            // nested value by the calling readObject or readArray.
            jsonObject = new JSONObject(parsedItems);
            return jsonObject;
        }

        /// <summary>
        /// Vyvolá událost pro oznámení o stavu zpracování JSON souboru
        /// </summary>
        /// <param name="path">Relativní cesta ve stromu objektů</param>
        /// <param name="jsonObject">Pokud je to JSONObject, pak je zde předán odkaz na právě zpracovávaný objekt, v opačném případě je předávaná hodnota null, informující o tom, že se jedná o jednoduchou proměnnou</param>
        /// <param name="index">Pokud je prvek pole (array) je zde předán index prvku, v opačném případě je vždy předaná hodnota -1</param>
        /// <param name="onProgress">Metoda, která je použita pro oznámení vlastnímu zpracování</param>
        private static void RaiseOnProgress(string path, JSONObject jsonObject, int index, ReportProgressDelegate onProgress)
        {
            // Reporting is optional; with a null callback parsing runs without notifications.
            if (onProgress != null)
            {
                onProgress(path, jsonObject, index);
            }
        }
        /// <summary>
        /// Reads the array.
        /// </summary>
        /// <param name="tokenizer">The tokenizer.</param>
        /// <param name="parentPath">Cesta pro prvky pole</param>
        /// <param name="onProgress">Metoda, která ohlašuje progress zpracování JSON souboru</param>
        /// <returns></returns>
        private static Array readArray(StringTokenizer tokenizer, string parentPath, ReportProgressDelegate onProgress)
        {
            // Elements collect in parsedItems; value holds a parsed object, array or string, while
            // currentValue with currentIsStringValue holds the text of the element being read.
            List<object> parsedItems = new List<object>();
            bool isEmpty = true;
            int index = 0;
            bool currentlyKeyPart = true;
            int arrayIndex = 0;
            bool inString = false;

            Token token;
            bool isValueReady = true;
            bool closing = false;
            KeyValuePair<string, string> item;
            string key = string.Empty;
            object value = null;
            string currentValue = string.Empty;
            bool currentIsStringValue = false;
            // Unlike readObject, an EOF token just ends the loop without an error, so an unclosed
            // array returns the elements read so far.
            while (!closing && (token = tokenizer.Next()) != null)
            {
                if (token.Kind == TokenKind.EOF)
                {
                    break;
                }
                if (inString)
                {
                    //proste predej vsechny znaky
                    if (token.Value == "'")
                    {
                        currentValue += "\"";
                        inString = false;
                    }
                    else
                    {
                        currentValue += token.Value;
                        currentIsStringValue = true;
                    }
                }
                else
                {
                    switch (token.Kind)
                    {
                        case TokenKind.Symbol:
                            switch (token.Value[0])
                            {
                                // Objects inside the array get the child path parentPath + "/[]",
                                // but are reported with the array's own path and
                                // parsedItems.Count, the index the element takes once stored; for
                                // "items":[{...},{...}] the calls are ("/items", first, 0) and
                                // ("/items", second, 1).
                                case '{':

                                    string objectPath = parentPath + "/[]";
                                    JSONObject obj = readObject(tokenizer, objectPath, onProgress);
                                    value = obj;

                                    RaiseOnProgress(parentPath, obj, parsedItems.Count, onProgress);
                                    break;
                                // A nested array is parsed recursively and not reported; objects
                                // inside it get paths ending in "/[]".
                                case '[':
                                    value = readArray(tokenizer, parentPath + "/[]", onProgress);
                                    break;
                                // ']' ends the loop; the last element is stored after it.
                                case ']':
                                    closing = true;
                                    break;
                                // A comma stores the current element: parsed values as they are,
                                // quoted text as a string, bare text through CastValue; with
                                // nothing between commas, as in [1,,2], null is stored.
                                case ',':
                                    isValueReady = false;
                                    if (value == null)
                                    {
                                        if (currentIsStringValue)
                                            value = currentValue;
                                        else if (!string.IsNullOrEmpty(currentValue))
                                            value = JSONObject.CastValue(currentValue);
                                    }
                                    parsedItems.Add(value);
                                    key = string.Empty;
                                    // Resets all per-element state so the next element starts
                                    // empty.
                                    value = null;
                                    currentValue = string.Empty;
                                    currentIsStringValue = false;
                                    break;
                            }
                            break;
                        // Quoted strings lose their surrounding double quotes and have escapes
                        // resolved; currentIsStringValue stops them from being passed to
                        // CastValue.
                        case TokenKind.QuotedString:
                            currentIsStringValue = true;
                            currentValue = token.Value;
                            if (!string.IsNullOrEmpty(currentValue) && currentValue.StartsWith("\"") && currentValue.EndsWith("\""))
                                currentValue = currentValue.Substring(1, currentValue.Length - 2);
                            currentValue = JSONObject.UnescapeCharacters(currentValue);
                            value = currentValue;
                            break;
                        // Bare tokens such as numbers or true are concatenated and converted when
                        // the element ends.
                        default:
                            currentValue += token.Value;
                            break;
                    }
                }
            }
            // Stores the element before ']'; an empty array "[]" or a trailing comma as in "[1,]"
            // leaves nothing pending, so nothing extra is added. For "[1,2]" the comma stores 1
            // and this block stores 2.
            if (value != null || !string.IsNullOrEmpty(currentValue))
            {
                if (value == null && !string.IsNullOrEmpty(currentValue))
                {
                    if (currentIsStringValue)
                        value = currentValue;
                    else
                        value = JSONObject.CastValue(currentValue);
                }
                parsedItems.Add(value);
            }
            // Elements come back in source order as an object[].
            return parsedItems.ToArray();
        }

        /// <summary>
        /// Vytvoří pole z jednotlivých položek, které jsou typu Object, Array nebo jsou PrimitiveTypem.
        /// </summary>
        /// <param name="text">Text nesoucí položky pole pro parsování</param>
        /// <returns></returns>
        internal static object[] ParseArray(string text)
        {
            // Works on array text with the outer brackets already removed, as addItemToList passes
            // it; each item is collected as text and converted by addItemToList.
            List<object> resultArray = new List<object>();
            StringTokenizer tokenizer = new StringTokenizer(text);
            // Apart from this flag, the tokenizer runs with its own defaults rather than the
            // configuration used by Parse2.
            tokenizer.IgnoreEscapeQuotationInQuoteString = true;
            Token token;
            StringBuilder sbItem = new StringBuilder();
            bool inObject = false;
            bool inArray = false;
            bool inQuotation = false;
            int arrayCounter = 0;
            int objectCounter = 0;
            while ((token = tokenizer.Next()) != null && token.Kind != TokenKind.EOF)
            {
                // Inside a nested object every token is copied and braces are counted, so commas
                // within it do not split the item.
                if (inObject)
                {
                    sbItem.Append(token.Value);
                    if (token.Kind == TokenKind.Symbol)
                    {
                        if (token.Value == "}")
                        {
                            objectCounter--;
                            if (objectCounter == 0)
                            {
                                inObject = false;
                            }
                        }
                        else if (token.Value == "{")
                        {
                            objectCounter++;
                        }
                    }
                }
                else if (inArray)
                {
                    sbItem.Append(token.Value);
                    if (token.Kind == TokenKind.Symbol)
                    {
                        if (token.Value == "]")
                        {
                            arrayCounter--;
                            if (arrayCounter == 0)
                            {
                                inArray = false;
                            }
                        }
                        else if (token.Value == "[")
                        {
                            arrayCounter++;
                        }
                    }

                }
                else if (inQuotation)
                {
                    // Between single quotes all tokens are copied; the closing quote is written as
                    // a double quote, so 'abc' reaches CastValue as "abc" in double quotes.
                    if (token.Value == "'")
                    {
                        sbItem.Append("\"");
                        inQuotation = false;
                    }
                    else
                    {
                        sbItem.Append(token.Value);
                    }
                }
                else
                {
                    // Outside nested values only '{', '[', a single quote and ',' are acted on,
                    // and each of the first three may only start an item.
                    if (token.Kind == TokenKind.Symbol)
                    {
                        switch (token.Value[0])
                        {
                            case '{':
                                if (sbItem.Length > 0)
                                    throw new JSONParseException("Invalid char '{' in array item " + sbItem.ToString() ?? "");
                                sbItem = new StringBuilder("{");
                                inObject = true;
                                objectCounter = 1;
                                break;
                            case '[':
                                if (sbItem.Length > 0)
                                    throw new JSONParseException("Invalid char '[' in array item " + sbItem.ToString());
                                sbItem = new StringBuilder("[");
                                inArray = true;
                                arrayCounter = 1;
                                break;
                            case '\'':
                                if (sbItem.Length > 0)
                                    throw new JSONParseException("Invalid char \"'\" in array item " + sbItem.ToString());
                                inQuotation = true;
                                sbItem = new StringBuilder("\"");
                                break;
                            // A comma ends the item; with no text collected, as in "1,,2", an
                            // empty string is passed on and converted by CastValue.
                            case ',':
                                addItemToList(resultArray, sbItem.ToString());
                                sbItem = new StringBuilder();
                                break;
                        }
                    }
                    else
                    {
                        // Whitespace-only tokens are dropped before an item starts; once it has
                        // started they are kept.
                        if (sbItem.Length > 0 || token.Value.Trim() != string.Empty)
                            sbItem.Append(token.Value);
                    }
                }


            }
            // The last item has no trailing comma, so it is added here if any text was collected.
            if (sbItem.Length > 0)
                addItemToList(resultArray, sbItem.ToString());
            return resultArray.ToArray();
        }

        /// <summary>
        /// Adds an item to an array.
        /// </summary>
        /// <param name="List">The list.</param>
        /// <param name="item">The item.</param>
        private static void addItemToList(List<object> List, string item)
        {
            // Object text is detected on the trimmed item and parsed through Parse, the splitParts
            // route.
            if (item != null && item.Trim().StartsWith("{") && item.Trim().EndsWith("}"))
            {
                JSONObject obj = JSONParser.Parse(item.Trim());
                List.Add(obj);
            }
            else if (item != null && item.StartsWith("[") && item.EndsWith("]"))
            {
                // This branch tests the untrimmed item, so an array item with surrounding
                // whitespace falls through to CastValue; otherwise the brackets are removed and
                // the inner text parsed recursively into a nested object[].
                string arrText = item.Substring(1, item.Length - 2);
                object[] array = JSONParser.ParseArray(arrText);
                List.Add(array);
            }
            else
            {
                // Every other item, including an empty string, is converted by
                // JSONObject.CastValue.
                object value = JSONObject.CastValue(item);
                List.Add(value);
            }
        }
    }
}
