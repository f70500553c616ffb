/*
 * Parses a line-based text table into entries that can be fetched by id, optionally filling in
 * named variables. Each kept line is either a compile variable definition starting with '{' or an
 * entry 'id: text'. In an entry's text, '|' becomes a newline, {name} is replaced by a compile
 * variable at load time, and [name] marks a lookup filled in by Fetch. Entries are stored as lists
 * that alternate literal text and lookup names, and both Fetch overloads rely on that layout.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TextFetcher {

    /// <summary>
    /// Each id maps to parts where even indices hold literal text and odd indices hold lookup
    /// names.
    /// </summary>
    Dictionary<string, List<string>> strings = new Dictionary<string, List<string>>();
    /// <summary>
    /// Compile variables kept across every Load of this instance; Load adds to this dictionary
    /// itself, not to a copy.
    /// </summary>
    Dictionary<string, string> definedCompileVars = new Dictionary<string, string>();

    public TextFetcher(string filename, Dictionary<string, string> compileVars = null) {
        using (FileStream fs = new FileStream(filename, FileMode.Open))
        using (StreamReader file = new StreamReader(fs)) {
            Load(file, filename, compileVars);
        }
    }

    public TextFetcher(byte[] bytes, string filename, Dictionary<string, string> compileVars = null) {
        MemoryStream ms = new MemoryStream(bytes);
        StreamReader file = new StreamReader(ms);
        Load(file, filename, compileVars);
    }

    /// <summary>
    /// For example, 'greet: Hello [count]!' gives id 'greet' and parts 'Hello ', 'count', '!'. Only
    /// the first whitespace character after the colon is skipped, wherever it falls. An empty id is
    /// logged and the line dropped, and a repeated id replaces the earlier entry.
    /// </summary>
    static void ParseLine(string line, string filename, int lineno, Dictionary<string, List<string>> strings, Dictionary<string, string> compileVars = null) {
        string id = string.Empty;
        int i = 0;
        for (i = 0; i < line.Length; ++i) {
            char c = line[i];
            if (c == ':') {
                ++i;
                break;
            }
            id += c;
        }

        id = id.Trim();

        if (string.IsNullOrEmpty(id)) {
            Debug.LogWarning(filename + ": Invalid string at line " + lineno);
            return;
        }

        bool isStringSegment = false;
        bool isLookup = false;
        bool isVars = false;

        string str = string.Empty;
        string varStr = string.Empty;

        List<string> parts = new List<string>();
        for (; i < line.Length; ++i) {
            char c = line[i];

            // ignore all whitespace at start of line
            if (char.IsWhiteSpace(c) && !isStringSegment) {
                isStringSegment = true;
            }
            // process compiler variable
            else if (c == '{') {
                isVars = true;
                varStr = string.Empty;
            }
            // process compiler variable
            else if (isVars && c == '}') {
                string name = varStr.Trim();
                string compileVar;
                if (compileVars != null && compileVars.TryGetValue(name, out compileVar)) {
                    str += compileVar;
                }
                else {
                    // An unknown compile variable stays in the text as written, braces included.
                    str += '{' + varStr + '}';
                }
                isVars = false;
            }
            // process lookup variable
            else if (c == '[') {
                // The text so far becomes a literal part even when it is empty, which keeps
                // literal and lookup parts alternating.
                parts.Add(str);
                str = string.Empty;
                isLookup = true;
            }
            // process lookup variable
            else if (isLookup && c == ']') {
                string varName = str.Trim();
                if (varName.Length > 0) {
                    parts.Add(varName);
                    str = string.Empty;
                }
                else {
                    // Empty brackets are not a lookup: the brackets and their contents are
                    // appended to the preceding literal part.
                    string lastPart = parts[parts.Count - 1];
                    lastPart += '[' + str + ']';
                    parts[parts.Count - 1] = lastPart;
                }
                isLookup = false;
            }
            // special new line token
            else {
                if (c == '|') {
                    c = '\n';
                }

                if (isVars) {
                    varStr += c;
                }
                else {
                    str += c;
                }
            }
        }

        if (str.Length > 0) {
            // Append directly to last string if this was a postfix lookup var
            if (isLookup) {
                parts[parts.Count - 1] += str;
            } else if (str.Length > 0) {
                parts.Add(str);
            }
        }

        strings[id] = parts;
    }

    /// <summary>
    /// Reads a definition such as '{title} Some text'. The name is the trimmed text between the
    /// braces, and the value is the rest of the line with its first whitespace character skipped. A
    /// '}' before any '{', or an empty name, is logged and the line ignored; a name already defined
    /// makes Add throw.
    /// </summary>
    static void ParseCompileVar(string line, string filename, int lineno, Dictionary<string, string> compileVars) {
        string name = string.Empty;
        int i = 0;
        bool isHead = false;
        for (; i < line.Length; ++i) {
            char c = line[i];
            if (c == '{') {
                isHead = true;
            }
            else {
                if (c == '}') {
                    if (!isHead) {
                        Debug.LogWarning("Unexpected " + c + " at line " + lineno + " in " + filename);
                        return;
                    }
                    ++i;
                    break;
                }
                if (isHead) {
                    name += c;
                }
            }
        }

        name = name.Trim();

        if (string.IsNullOrEmpty(name)) {
            Debug.LogWarning("Invalid compile var at line " + lineno + " in " + filename);
            return;
        }

        string value = string.Empty;
        isHead = false;
        for (; i < line.Length; ++i) {
            char c = line[i];
            if (char.IsWhiteSpace(c) && !isHead) {
                isHead = true;
            }
            else {
                value += c;
            }
        }

        compileVars.Add(name, value);
    }

    void Load(StreamReader file, string filename, Dictionary<string, string> compileVars) {
        Dictionary<string, string> fileVars = definedCompileVars;
        if (compileVars != null) {
            foreach (KeyValuePair<string, string> pair in compileVars) {
                fileVars.Add(pair.Key, pair.Value);
            }
        }

        Dictionary<string, List<string>> fileStrings = new Dictionary<string, List<string>>();

        int lineNo = 1;
        while (!file.EndOfStream) {
            // Lines are trimmed first, then blank lines and lines starting with '#' are skipped
            // but still counted for the line numbers in warnings.
            string line = file.ReadLine().Trim();
            if (!string.IsNullOrEmpty(line) && line[0] != '#') {
                if (line[0] == '{') {
                    ParseCompileVar(line, filename, lineNo, fileVars);
                }
                else {
                    ParseLine(line, filename, lineNo, fileStrings, fileVars);
                }
            }
            ++lineNo;
        }

        // Entries from this load replace any earlier ones entirely, while compile variables are
        // kept.
        Filename = filename;
        strings = fileStrings;
    }

    /// <summary>
    /// Rebuilds the text with each lookup left as its bracketed name; an unknown id is logged and
    /// the id itself is returned.
    /// </summary>
    public string Fetch(string id) {
		List<string> parts;
        if (strings.TryGetValue(id, out parts)) {
            string term = string.Empty;
            bool isLookup = false;
            foreach (string part in parts) {
                if (isLookup) {
                    term += '[' + part + ']';
                }
                else {
                    term += part;
                }
                isLookup = !isLookup;
            }
            return term;
        }
        Debug.LogWarning("No string id: " + id);
        return id;
    }

    /// <summary>
    /// Works like Fetch(id) but replaces each lookup with the matching value's ToString(), so vars
    /// {count: 3} turn 'greet' above into 'Hello 3!'. A missing variable is logged and left
    /// bracketed.
    /// </summary>
    public string Fetch(string id, Dictionary<string, object> vars) {
        List<string> parts;
        if (strings.TryGetValue(id, out parts)) {
            string term = string.Empty;
            bool isLookup = false;
            foreach (string part in parts) {
                if (isLookup) {
                    object varValue;
                    if (vars.TryGetValue(part, out varValue)) {
                        term += varValue.ToString();
                    }
                    else {
                        Debug.LogWarning("Expected variable for '" + part + "' in " + id);
                        term += '[' + part + ']';
                    }
                }
                else {
                    term += part;
                }
                isLookup = !isLookup;
            }
            return term;
        }
        Debug.LogWarning("No string id: " + id);
        return id;
    }

    public bool HasString(string id) {
        return strings.ContainsKey(id);
    }

    public string Filename { get; private set; }

}
