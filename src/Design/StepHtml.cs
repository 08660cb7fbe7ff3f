/*
 * Converts one line of calculation text into an HTML fragment by splitting off a trailing code
 * reference and a leading label, scanning the rest into a list of pieces, and rewriting that list
 * in fixed passes before rendering it. Parse builds the pieces and attaches superscripts, raised
 * marks and subscripts to the atom they follow. DropSubstitutions removes purely numeric middle
 * steps, Fractions folds slashes into stacked fractions, MarkResult wraps the final value in bold
 * markers, and Render walks the pieces into markup. Each piece keeps its literal Raw text beside
 * its Html, so Shorten can rebuild plain text from the same parse. Any exception falls back to the
 * encoded input rather than partial markup.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// Renders a calculation step's math text as HTML with typographic notation:
///   Fy    -> F with subscript y   (a known symbol: first letter in italics, the rest subscripted)
///   x^2, x^(n+1) -> superscripts
///   a/b   -> a stacked fraction
///   √x    -> a root sign over its operand
///   3.74E+07 -> 3.74×10 with superscript 7
/// A leading label and a trailing code reference are set apart, and the value the
/// step arrives at is set in bold.
/// Does not alter spacing, line length or the pre-wrapped line breaks.
/// </summary>
public static class StepHtml
{
    // ---------------- public API ----------------

    public static string Format(string step) => Format(step, false);

    /// <summary>
    /// When false, substitutions that only repeat the numbers before the result
    /// are left out of the step.
    /// </summary>
    public static string Format(string step, bool numbers)
    {
        // Null and empty input both give an empty string, so callers never receive null.
        if (string.IsNullOrEmpty(step)) return "";
        try
        {
            var text = step;
            string? suffix = null;
            string? prefix = null;

            // clause reference at the end, e.g. "(AISC Eq. F2-1)."
            var m = Reference.Match(text);
            // The reference is split off only when something comes before it (Index > 0); a step
            // that is nothing but a reference is rendered as math text instead. Trim drops the
            // whitespace the pattern allows before the parenthesis.
            if (m.Success && m.Index > 0)
            {
                suffix = text.Substring(m.Index).Trim();
                text = text.Substring(0, m.Index);
            }
            // a leading calc-tree label such as "Shear check: "
            var lm = Label.Match(text);
            // The label group must hold a non-space character, is at most 70 characters and cannot
            // contain '=', ':' or ';', so "Mn = 5: ok" is not taken as a label because of its '='.
            if (lm.Success && lm.Groups[1].Value.Trim().Length > 0)
            {
                prefix = lm.Groups[1].Value;
                // lm.Length covers the colon and the whitespace after it, so the remaining text
                // starts at its first non-space character.
                text = text.Substring(lm.Length);
            }

            var html = new StringBuilder();
            // The label is rendered as math so its symbols get subscripts, but nothing in it is
            // bolded or dropped; the colon consumed by the match is written back after it.
            if (prefix != null) html.Append("<span class=\"lbl\">")
                                    .Append(Math(prefix, boldResult: false, law: false)).Append(":</span> ");

            // Passing !numbers means the one-argument Format drops repeated numeric substitutions
            // by default.
            html.Append(Math(text, boldResult: true, law: !numbers));
            // The reference is encoded as plain text and never parsed, so clause numbers in it are
            // not turned into fractions or symbols.
            if (suffix != null) html.Append("<span class=\"ref\">")
                                    .Append(WebUtility.HtmlEncode(suffix)).Append("</span>");
            return html.ToString();
        }
        catch (System.Exception)
        {
            // The whole original step, label and reference included, comes back encoded and
            // without any markup.
            return WebUtility.HtmlEncode(step);     // never fail on a parse problem
        }
    }

    /// <summary>
    /// The step as plain text with the substitutions that only repeat the
    /// numbers left out; a trailing reference and a leading label stay as they are.
    /// </summary>
    public static string Shorten(string step)
    {
        // Null gives "", and an empty string is returned as it is.
        if (string.IsNullOrEmpty(step)) return step ?? "";
        try
        {
            var text = step; string pre = ""; string post = "";
            // Leave a "(Eq. …)" reference and a leading calc-tree label as they are.
            var r = Reference.Match(text);
            // Unlike Format, the matched text is kept untrimmed, so the whitespace around the
            // reference survives.
            if (r.Success && r.Index > 0) { post = text.Substring(r.Index); text = text.Substring(0, r.Index); }
            var l = Label.Match(text);
            // pre keeps the whole match, the colon and the whitespace after it included.
            if (l.Success && l.Groups[1].Value.Trim().Length > 0) { pre = text.Substring(0, l.Length); text = text.Substring(l.Length); }

            // Only substitutions are removed; Fractions and MarkResult are not run, so every piece
            // still carries its literal characters.
            var pos = 0; var pieces = Parse(text, ref pos, false);
            DropSubstitutions(pieces);
            var sb = new StringBuilder(pre);
            // Concatenating Raw rebuilds the kept text character for character, because every
            // parse branch appends what it consumes (carets, exponents, raised marks, attached
            // names, whole bracket groups) to some piece's Raw.
            foreach (var p in pieces) sb.Append(p.Raw);
            return sb.Append(post).ToString();
        }
        catch (System.Exception)
        {
            return step;
        }
    }

    /// <summary>Escape plain text for the HTML view but tidy exponent numbers
    /// (3.52e-08 -> 3.52×10<sup>−8</sup>).</summary>
    public static string Plain(string? text)
    {
        var s = WebUtility.HtmlEncode(text ?? "");
        // Encoding runs first, and the lookarounds skip an exponent glued to a word character or
        // dot, so "x1e5" is left alone while a free-standing "1.2E+05" is rewritten by Number.
        return Regex.Replace(s, @"(?<![\w.])(\d+(?:\.\d+)?)[Ee]([+\-]?)(\d+)(?![\w.])",
                             m => Number(m.Value));
    }

    // ---------------- math ----------------

    // Design symbols: the first letter is the symbol, the rest is its subscript.
    static readonly HashSet<string> Symbols = new HashSet<string>(StringComparer.Ordinal)
    {
        "fca","fbc","fbt","fbcx","fbcy","Fbc","Fbt","Fbcx","Fbcy","FEx","FEy","FE",
        "Fltb","Fltb1","Fltb2","qall","qb","Cmx","Cmy","A1","A2","Aeff","Ae","Ag",
        "Acp","Acv","Ao","As","Ast","Av","Aw","Awf","An","Ac","Ab","B1","B2","Cb","Cc",
        "Ci","Cm","Cp","Cr","Ct","Cv","Cv1","Cv2","Cw","CM","CF","CV","CL","CP","Cfu",
        "Ec","Es","Emin","E'min","F'b","F'b1","F'b2","F'c","F't","F'v","F'cE",
        "Fb","FbE","FbE1","Fc","FcE","FcE1","FcE2","Fcr","Fcy",
        "Fe","Fex","Fey","Fez","Fel","Fcl","Fcm","Fsu","Fsy","Ft","Ftu","Fty",
        "Fu","Fv","Fy","Fyw","Fyf","Fn","Fnt","Fnv",
        "Ig","Ie","Icr","Ix","Iy","Iz","Jc","K1","K2","Kx","Ky","Kz","KF",
        "Lb","Lc","Lcz","Lp","Lr","Lx","Ly","Lz","Lu","Le",
        "M1","M2","Ma","Mc","Mcx","Mcy","Mf","Mn","Mnx","Mny","Mnp","Mnu","Mp","Mr",
        "Mrx","Mry","Mu","Mua","Mub","Mux","Muy","My","Mz","Myc","Mlb","Mltb","Mxy",
        "Mx","Nxy","Nx","Ny","Pc","Pe","Pe1","Pe2","Pn","Pnt","Pnc","Pr","Pu","Py","Po","Pa",
        "Qx","Qy","Rn","Rpc","Rpg","Rx","Ry","Rm","Sx","Sxc","Sxt","Sy","Sz",
        "Tc","Tn","Tr","Tu","Vc","Vn","Vr","Vu","Vy","Vz","Vs","Yi","Zx","Zy","Zz",
        "b0","b1","b2","bf","bw","be","c1","c2","f'c","fc","fy","fyt","fr","fs",
        "hw","ht","kv","kc","lu","lc","rts","rx","ry","rz","ro","tf","tw","vc","vu","vn","wc",
        "Ja","Jb","rt","ho","hc","aw","FL",
        "R1","R2","Sce","bfc","tfc","Af","rT","Iyc",
        "Is","Ia","C1","C2","f1","f2","Seff",
        "Se","Mcr","Fcry","Fcrz","Fcrft","dw","bc","ds",
        "be1","be2","xo","yo","ri","rI","rcy","Fyb","Fyp","Fyc","Fbp","Fw","Rt","Ps","Kp","Kg","Zp",
        "Text","Leff","Areq","treq","tst","bst","tb","bb","tp","db","hb","Ay","feq","fb","ts",
        "emin","emax","pmin","gmin","tmin",
        "zNA","hext"
    };

    // Unit names: these are never treated as variables.
    static readonly HashSet<string> Units = new HashSet<string>(StringComparer.Ordinal)
    {
        "mm","mm²","mm³","mm⁴","m","m²","kN","N","MPa","GPa","Pa","ksi","psi","kip","kips",
        "in","in²","ft","lb","kg","s","kN·m","N·mm","cm","cm²"
    };

    // Trailing clause references, e.g. "(AISC Eq. G2-1)." or "(Table 4-4)".
    static readonly Regex Reference = new Regex(
        @"\s*\((?:Eq\.|Eqs\.|Table|§|AISC|ACI|NDS|ADM|ASCE)[^()]*\)\.?\s*$");

    // A leading calc-tree label, e.g. "Shear check: "
    static readonly Regex Label = new Regex(@"^([^=:;]{1,70}?):\s+(?=\S)");

    /// <summary>
    /// Space is a whitespace run, Op a single operator or punctuation character, Num a number
    /// possibly with a name attached, Ident a name, Clause a code clause number, Greek a Greek
    /// letter with an optional subscript, Group a bracketed sub-list, Frac a stacked fraction built
    /// by Fractions, Text literal characters or a markup marker.
    /// </summary>
    enum Kind { Space, Op, Num, Ident, Clause, Greek, Group, Frac, Text }

    sealed class Piece
    {
        public Kind Kind;
        /// <summary>
        /// Only atoms can take a superscript or raised marks, serve as fraction operands, or be the
        /// argument of a root sign.
        /// </summary>
        public bool Atom => Kind == Kind.Num || Kind == Kind.Ident || Kind == Kind.Group ||
                            Kind == Kind.Frac || Kind == Kind.Greek;
        /// <summary>
        /// Inner holds a Group's contents and is null for every other kind, which is why recursive
        /// callers use it only after checking for Kind.Group.
        /// </summary>
        public List<Piece>? Inner;
        public string Raw = "";      // the literal characters
        public string Html = "";     // rendered (without trailing marks and superscript)
        public string Sup = "";      // superscript (rendered)
        public string Post = "";     // trailing raised characters (rendered)
        /// <summary>
        /// Open and Close record which bracket pair a Group used, so Render writes square brackets
        /// back as square brackets.
        /// </summary>
        public char Open = '(', Close = ')';
    }

    // Render a chunk of math text.  If boldResult is true the value that the
    // step arrives at is emphasised.  If law is true, substitutions that only
    // repeat the numbers (e.g. "Mn = Fy·Zx = 50·100 = 5000" loses "= 50·100 ")
    // are left out.
    static string Math(string text, bool boldResult, bool law)
    {
        int i = 0;
        var list = Parse(text, ref i, false);
        // The order matters: DropSubstitutions needs the flat "=" and number pieces before
        // Fractions merges operands, and MarkResult runs after Fractions, so a number already
        // folded into a fraction is no longer a Num and is never bolded; the bold markers must
        // exist before Render.
        if (law) DropSubstitutions(list);
        Fractions(list);
        if (boldResult) MarkResult(list);
        return Render(list);
    }

    // ---------------- parsing ----------------

    static List<Piece> Parse(string s, ref int i, bool inGroup)
    {
        // i is shared by reference, so a nested call for a bracket group or an exponent leaves i
        // just past what it consumed; inGroup tells the call to stop at a closing bracket.
        var list = new List<Piece>();
        while (i < s.Length)
        {
            char ch = s[i];
            if (ch == ')' || ch == ']')
            {
                // Inside a group either ')' or ']' ends it and is consumed; the caller then checks
                // which one it was.
                if (inGroup) { i++; return list; }
                // At the top level an unmatched closer is an ordinary operator piece.
                list.Add(new Piece { Kind = Kind.Op, Raw = ch.ToString() }); i++; continue;
            }
            if (ch == '(' || ch == '[')
            {
                char close = ch == '(' ? ')' : ']';
                // start is kept so the group's Raw can be cut from the text, or the scan rewound
                // if no matching closer turns up.
                int start = i++;
                var inner = Parse(s, ref i, true);
                // s[i - 1] is the last character the inner call consumed and equals close only
                // when the matching bracket was found; a missing or mismatched closer falls
                // through.
                if (i <= s.Length && s[i - 1] == close)
                {
                    var g = new Piece { Kind = Kind.Group, Inner = inner,
                                        Raw = s.Substring(start, i - start), Open = ch, Close = close };
                    list.Add(g);
                    continue;
                }
                // The failed group is undone: only the opening bracket becomes text and scanning
                // resumes right after it, so "(a+b" gives "(" followed by a, +, b parsed at this
                // level.
                i = start; list.Add(new Piece { Kind = Kind.Text, Raw = ch.ToString() }); i++; continue;
            }
            if (char.IsWhiteSpace(ch))
            {
                int j = i; while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                // A whitespace run becomes one Space piece that keeps its exact characters for
                // Render and Shorten.
                list.Add(new Piece { Kind = Kind.Space, Raw = s.Substring(i, j - i) }); i = j; continue;
            }
            if (Raised.IndexOf(ch) >= 0)
            {
                int j = i;
                while (j < s.Length && Raised.IndexOf(s[j]) >= 0) j++;
                string raised = s.Substring(i, j - i);
                var prev = list.Count > 0 ? list[list.Count - 1] : null;
                // Raised marks on an atom are stored encoded in Post and kept in Raw; "mm²" gives
                // an Ident "mm" with Post "²", which is why unit checks elsewhere trim ², ³ and ⁴
                // before looking in Units.
                if (prev != null && prev.Atom) { prev.Post += System.Net.WebUtility.HtmlEncode(raised); prev.Raw += raised; }
                else list.Add(new Piece { Kind = Kind.Text, Raw = raised });
                i = j; continue;
            }
            // A caret is a power only directly after an atom and with a character after it; "x ^2"
            // with a space, or a trailing "^", stays a plain operator.
            if (ch == '^' && list.Count > 0 && list[list.Count - 1].Atom && i + 1 < s.Length)
            {
                int j = i + 1;
                List<Piece> ex;
                // "^(" reads to the matching closer, which the nested call consumes, so "x^(n+1)"
                // puts n+1 in the superscript.
                if (s[j] == '(')
                {
                    j++;
                    ex = Parse(s, ref j, true);
                }
                else
                {
                    int k = j;
                    while (k < s.Length && (char.IsLetterOrDigit(s[k]) || s[k] == '.')) k++;
                    // A caret followed by anything other than a letter, digit, dot or "(", such as
                    // "x^-1", stays a plain "^".
                    if (k == j) { list.Add(new Piece { Kind = Kind.Op, Raw = "^" }); i++; continue; }
                    int p = 0;
                    // The run of letters, digits and dots is parsed on its own, so names in an
                    // exponent still get symbol formatting.
                    ex = Parse(s.Substring(j, k - j), ref p, false);
                    j = k;
                }
                var prev = list[list.Count - 1];
                // Superscripts are appended, so a second caret on the same atom extends the
                // existing superscript text.
                prev.Sup += Render(ex);
                prev.Raw += s.Substring(i, j - i);
                i = j; continue;
            }
            if (char.IsDigit(ch) || (ch == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                var m = System.Text.RegularExpressions.Regex.Match(s.Substring(i),
                                 @"^\d*\.?\d+(?:[Ee][+\-]?\d+)?");
                string num = m.Value;
                var p = new Piece { Kind = Kind.Num, Raw = num, Html = Number(num) };
                i += num.Length;
                // a name written directly after a number stays with it, e.g. "2bf"
                if (i < s.Length && char.IsLetter(s[i]) && Greek.IndexOf(s[i]) < 0)
                {
                    // The attached name keeps its symbol formatting, so "2bf" shows 2 then b
                    // italic with f subscripted, and the Num's Raw now holds letters, which
                    // HasOperator and HasSymbol treat as an implied product of a symbol.
                    var unit = ReadIdent(s, ref i);
                    p.Raw += unit.Raw; p.Html += unit.Html;
                }
                list.Add(p); continue;
            }
            if (Greek.IndexOf(ch) >= 0)
            {
                i++;
                // A Greek letter is always set in italics.
                var g = new Piece { Kind = Kind.Greek, Raw = ch.ToString(), Html = "<i>" + ch + "</i>" };
                // a Greek letter may carry a subscript, e.g. φb
                if (i < s.Length && char.IsLetterOrDigit(s[i]) && Greek.IndexOf(s[i]) < 0)
                {
                    int save = i;
                    var word = ReadIdent(s, ref i);
                    // The word after the letter is handled four ways: a known symbol or
                    // capitalised word is appended with its own formatting ("φMn"), a lower-case
                    // letter before a capital is subscripted and the rest formatted ("φbMn"), up
                    // to three lower-case letters or digits become the subscript ("φb", "φ1"), and
                    // anything else is rewound to be parsed separately.
                    if (Symbols.Contains(word.Raw) || (word.Raw.Length > 1 && char.IsUpper(word.Raw[0])))
                    { g.Raw += word.Raw; g.Html += word.Html; }
                    else if (word.Raw.Length > 1 && char.IsLower(word.Raw[0]) && char.IsUpper(word.Raw[1]))
                    { g.Raw += word.Raw; g.Html += "<sub>" + WebUtility.HtmlEncode(word.Raw.Substring(0, 1)) + "</sub>" + Symbol(word.Raw.Substring(1)); }
                    else if (word.Raw.Length <= 3 && word.Raw == word.Raw.ToLowerInvariant())
                    { g.Raw += word.Raw; g.Html += "<sub>" + WebUtility.HtmlEncode(word.Raw) + "</sub>"; }
                    else i = save;
                }
                list.Add(g); continue;
            }
            if (char.IsLetter(ch))
            {
                // A code clause reference (G2.2-1, E3-4b etc.) is plain text
                var clause = System.Text.RegularExpressions.Regex.Match(s.Substring(i),
                                 @"^[A-Z]\d+(?:\.\d+)*-\d+[a-z]?\b");
                if (clause.Success) { list.Add(new Piece { Kind = Kind.Clause, Raw = clause.Value }); i += clause.Value.Length; continue; }
                var idn = ReadIdent(s, ref i);
                // "Fy,w": a symbol followed by a comma and a lower-case run keeps the
                // run in its subscript
                if (Symbols.Contains(idn.Raw) && idn.Raw.Length > 1 && i + 1 < s.Length
                    && s[i] == ',' && char.IsLower(s[i + 1]))
                {
                    int e = i + 1; while (e < s.Length && char.IsLower(s[e])) e++;
                    // The lower-case run must end the text or be followed by a non-alphanumeric
                    // character; in "Fy,web2" the run stops at the digit, so the comma is not
                    // merged.
                    if (e >= s.Length || !char.IsLetterOrDigit(s[e]))
                    {
                        // The subscript keeps the comma: "Fy,w" shows F italic with "y,w"
                        // subscripted.
                        string sub2 = idn.Raw.Substring(1) + s.Substring(i, e - i);
                        idn.Html = "<i>" + WebUtility.HtmlEncode(idn.Raw.Substring(0, 1)) + "</i><sub>" + WebUtility.HtmlEncode(sub2) + "</sub>";
                        idn.Raw += s.Substring(i, e - i);
                        i = e;
                    }
                }
                // A one-letter name directly followed by one Greek letter that ends the word takes
                // that letter as its subscript, so "kθ" shows k italic with θ below, while "kθx"
                // is left alone.
                if (idn.Raw.Length == 1 && i < s.Length && Greek.IndexOf(s[i]) >= 0
                    && (i + 1 >= s.Length || !char.IsLetter(s[i + 1])))
                { idn.Html = "<i>" + WebUtility.HtmlEncode(idn.Raw) + "</i><sub>" + s[i] + "</sub>"; idn.Raw += s[i]; i++; }
                list.Add(idn); continue;
            }
            if (ch == '√') { list.Add(new Piece { Kind = Kind.Op, Raw = "√" }); i++; continue; }
            // Every other character, including "=", "·", "/", ",", ";" and ".", becomes a
            // one-character Op, and the later passes recognise operators by that single character.
            list.Add(new Piece { Kind = Kind.Op, Raw = ch.ToString() }); i++;
        }
        return list;
    }

    static Piece ReadIdent(string s, ref int i)
    {
        int j = i;
        // Greek letters count as letters to char.IsLetter, so they are excluded to end a name; an
        // apostrophe stays only inside a name and before a letter, so "F'b" is one name but the
        // quote in "F'" is not taken.
        while (j < s.Length && ((char.IsLetterOrDigit(s[j]) && Greek.IndexOf(s[j]) < 0) ||
               (s[j] == '\'' && j > i && j + 1 < s.Length && char.IsLetter(s[j + 1]))))
            j++;
        // At least one character is always consumed, so the caller's scan always advances.
        if (j == i) j = i + 1;
        string w = s.Substring(i, j - i); i = j;
        return new Piece { Kind = Kind.Ident, Raw = w, Html = Symbol(w) };
    }

    // A known symbol is its first letter in italics with the rest as subscript
    // ("Kv" -> K<sub>v</sub>). An apostrophe stays with the letter it follows:
    // "E'min" becomes "E′" with "min" subscripted.
    static string Symbol(string w)
    {
        // Unknown names come back encoded and upright; only names in Symbols get italics and a
        // subscript here, though Render may still italicise a single letter.
        if (!Symbols.Contains(w)) return WebUtility.HtmlEncode(w);
        int split = w.Length > 1 && w[1] == '\'' ? 2 : 1;
        string sym = w.Substring(0, split).Replace("'", "′");
        return "<i>" + WebUtility.HtmlEncode(sym) + "</i><sub>" + WebUtility.HtmlEncode(w.Substring(split)) + "</sub>";
    }

    // 3.74E+07 -> 3.74×10<sup>7</sup>
    static string Number(string n)
    {
        // Only the full exponent form matches; a plain number such as "12.5" comes back unchanged.
        var m = System.Text.RegularExpressions.Regex.Match(n, @"^(\d*\.?\d+)[Ee]([+\-]?)(\d+)$");
        if (!m.Success) return n;
        // Leading zeros of the exponent are dropped and "-" becomes the typographic minus:
        // "1.2E+05" gives 1.2×10 with superscript 5.
        string e = (m.Groups[2].Value == "-" ? "−" : "") + m.Groups[3].Value.TrimStart('0');
        // An all-zero exponent trims to nothing, so "5E+00" and "5E-00" both show the power 0.
        if (e == "" || e == "−") e = "0";
        return m.Groups[1].Value + "×10<sup>" + e + "</sup>";
    }

    // ---------------- substitutions and fractions ----------------

    // "= numbers =" after a symbolic expression only repeats the values before the
    // result, so that part is left out (also in the title).
    // The law that the substitution follows is left in place.
    static void DropSubstitutions(List<Piece> list)
    {
        // start marks where the current clause begins; ";", "→", "," and ":" end a clause, so an
        // "=" never looks past them for its partner or its left side.
        int start = 0;
        for (int k = 0; k < list.Count; k++)
        {
            var p = list[k];
            if (p.Kind == Kind.Op && (p.Raw == ";" || p.Raw == "→" || p.Raw == "," || p.Raw == ":"))
            { start = k + 1; continue; }
            bool eq = p.Kind == Kind.Op && p.Raw == "=";
            int close = -1;
            // close is the next "=" in the same clause; without one there is nothing between two
            // equals signs to remove.
            if (eq) for (int j = k + 1; j < list.Count; j++)
                {
                    var t = list[j];
                    if (t.Kind == Kind.Op && (t.Raw == ";" || t.Raw == "→" || t.Raw == "," || t.Raw == ":")) break;
                    if (t.Kind == Kind.Op && t.Raw == "=") { close = j; break; }
                }
            if (close < 0) continue;
            if (!Numeric(list, k + 1, close)) continue;                 // nothing but numbers after "="
            // The left side runs from just after the previous "=" in the clause, or from the
            // clause start if there is none.
            int op = start; for (int j = k - 1; j >= start; j--) if (list[j].Kind == Kind.Op && list[j].Raw == "=") { op = j + 1; break; }
            // A substitution is dropped only after a symbolic calculation: a left side that is not
            // numeric and holds both a symbol and an operator, so "x = 2·3 = 6" keeps "2·3"
            // because "x" alone has no operator.
            if (Numeric(list, op, k) || !HasSymbol(list, op, k) || !HasOperator(list, op, k)) continue;
            // The removed range is the "=" at k and the numbers up to, not including, the closing
            // "="; for "Mn = Fy·Zx = 50·100 = 5000" the second "=" qualifies and the step becomes
            // "Mn = Fy·Zx = 5000".
            list.RemoveRange(k, close - k);
            // Stepping back re-examines index k, which now holds the closing "=", so a further
            // numeric run in the same chain is tested against the same left side.
            k--;
        }
    }

    static bool Numeric(List<Piece> list, int a, int b)
    {
        // The range counts only with at least two numbers and one arithmetic operator, so a lone
        // value such as " 5000 " is not a substitution.
        int nums = 0, ops = 0;
        for (int i = a; i < b; i++)
        {
            var p = list[i];
            switch (p.Kind)
            {
                case Kind.Space: break;
                case Kind.Num:
                    // The Raw must be bare digits and dots with an optional exponent and trailing
                    // ², ³ or ⁴; a number with an attached name or a caret power fails.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(p.Raw, @"^[\d.]+(?:[Ee][+\-]?\d+)?[²³⁴]*$")) return false;
                    nums++; break;
                case Kind.Op:
                    // A comparison, "=" or a separator makes the range a statement rather than
                    // arithmetic.
                    if ("≤≥<>=;,:→".IndexOf(p.Raw[0]) >= 0) return false;
                    // Other one-character operators, such as a stray ")" or ".", are allowed but
                    // not counted.
                    if ("×·/+−-√^".IndexOf(p.Raw[0]) >= 0) ops++;
                    break;
                case Kind.Greek:
                    if (p.Raw != "π") return false;            // α·β etc. are symbols
                    break;
                case Kind.Group:
                    // A bracketed sub-expression counts as one number when it is numeric itself or
                    // holds a single signed value.
                    if (!Numeric(p.Inner!, 0, p.Inner!.Count) && !OneNumber(p.Inner!)) return false; nums++; break;
                case Kind.Ident:          // a unit, e.g. mm in (mm-mm)/(mm·mm)
                    if (!Units.Contains(p.Raw.TrimEnd('²', '³', '⁴'))) return false;
                    break;
                // Clauses, fractions and text never belong to a numeric substitution.
                default: return false;
            }
        }
        return nums >= 2 && ops >= 1;
    }

    // A negative value is held inside a group, "(-0.005)": still the value.
    static bool OneNumber(List<Piece> inner)
    {
        // Spaces and sign characters are skipped and exactly one number must remain, so "(2 3)" is
        // rejected.
        int nums = 0;
        foreach (var p in inner)
        {
            if (p.Kind == Kind.Space) continue;
            if (p.Kind == Kind.Num || (p.Kind == Kind.Op && (p.Raw == "−" || p.Raw == "-")))
            { if (p.Kind == Kind.Num) nums++; continue; }
            return false;
        }
        return nums == 1;
    }

    // the expression actually computes something
    static bool HasOperator(List<Piece> list, int a, int b)
    {
        for (int i = a; i < b; i++)
        {
            var p = list[i];
            if (p.Kind == Kind.Op && "×·/+−-√^".IndexOf(p.Raw[0]) >= 0) return true;
            if (p.Kind == Kind.Group || p.Post.Length > 0 || p.Sup.Length > 0) return true;   // (a), x², x^2
            // A number with letters attached, such as "2bf", is an implied product.
            if (p.Kind == Kind.Num && System.Text.RegularExpressions.Regex.IsMatch(p.Raw, "[A-Za-z]")) return true;
        }
        return false;
    }

    static bool HasSymbol(List<Piece> list, int a, int b)
    {
        for (int i = a; i < b; i++)
        {
            var p = list[i];
            // π is a constant, not a symbol; unit names do not count either, and groups are
            // searched recursively.
            if (p.Kind == Kind.Greek && p.Raw != "π") return true;
            if (p.Kind == Kind.Ident && !Units.Contains(p.Raw.TrimEnd('²', '³', '⁴'))) return true;
            if (p.Kind == Kind.Num && System.Text.RegularExpressions.Regex.IsMatch(p.Raw, "[A-Za-z]")) return true;
            if (p.Kind == Kind.Group && HasSymbol(p.Inner!, 0, p.Inner!.Count)) return true;
        }
        return false;
    }

    // a "/" between two operands becomes a stacked fraction
    static void Fractions(List<Piece> list, bool top = true)
    {
        // Groups are handled first, with top false, so nested slashes become fractions before this
        // level is scanned.
        foreach (var g in list) if (g.Kind == Kind.Group) Fractions(g.Inner!, false);
        for (int s = 0; s < list.Count; s++)
        {
            if (list[s].Kind != Kind.Op || list[s].Raw != "/") continue;
            int a = s - 1; while (a >= 0 && list[a].Kind == Kind.Space) a--;
            int b = s + 1; while (b < list.Count && list[b].Kind == Kind.Space) b++;
            // A slash at either end of the list has no operand and stays inline.
            if (a < 0 || b >= list.Count) continue;
            var num = list[a]; var den = list[b];
            // Both neighbours must be atoms and neither may be a unit, so "kN/m" and "mm²/mm" stay
            // inline.
            if (!(num.Atom && den.Atom && !Units.Contains(num.Raw)) || Units.Contains(den.Raw)) continue;
            if (Word(num) && Word(den)) continue;
            // "Eq. 3/4": a numbered reference, not a division
            if (num.Kind == Kind.Num && den.Kind == Kind.Num)
            {
                int q = a - 1; while (q >= 0 && list[q].Kind == Kind.Space) q--;
                if (q >= 1 && list[q].Raw == "." && (list[q - 1].Raw == "Eq" || list[q - 1].Raw == "Eqs")) continue;
            }
            // the numerator follows a unit and a product sign
            if (a >= 2 && list[a - 1].Raw == "·" && Units.Contains(list[a - 2].Raw)) continue;
            // "12 / 4 in": two spaced numbers followed by a unit, a separator, a bracket or the end stay inline
            if (top && num.Kind == Kind.Num && den.Kind == Kind.Num && a < s - 1 && b > s + 1)
            {
                // This applies only at the top level and only when spaces stand on both sides of
                // the slash; a bracket group after the denominator also keeps it inline.
                int q = b + 1; while (q < list.Count && list[q].Kind == Kind.Space) q++;
                if (q >= list.Count || list[q].Kind == Kind.Ident && Units.Contains(list[q].Raw.TrimEnd('²', '³', '⁴'))
                    || list[q].Kind == Kind.Op && ";,.".IndexOf(list[q].Raw[0]) >= 0 || list[q].Kind == Kind.Group) continue;
            }
            // a run of products in the numerator: Lpd·B·dmax/(8·Ian)
            int na = a;
            // Products are gathered only when the numerator touches the slash; "atom·" pairs are
            // taken leftwards while the atom is not a unit, so in "Lpd·B·dmax/(8·Ian)" na moves
            // from dmax back to Lpd.
            if (a == s - 1)
                while (na >= 2 && list[na - 1].Kind == Kind.Op && list[na - 1].Raw == "·"
                       && list[na - 2].Atom && !Units.Contains(list[na - 2].Raw)) na -= 2;
            // A single numerator goes through Operand, which drops redundant parentheses; a
            // product run is rendered as it stands.
            string source = na == a ? Operand(num) : Render(list.GetRange(na, a - na + 1));
            var frac = new Piece { Kind = Kind.Frac, Raw = "" };
            // Raw joins the operand texts with "/" but without any spaces around the slash.
            for (int k = na; k <= a; k++) frac.Raw += list[k].Raw;
            frac.Raw += "/" + den.Raw;
            frac.Html = "<span class=\"frac\"><span>" + source + "</span><span>" + Operand(den) + "</span></span>";
            // The numerator run, the slash, any spaces and the denominator are replaced by one
            // Frac piece.
            list.RemoveRange(na, b - na + 1);
            list.Insert(na, frac);
            // Resuming at the new piece makes "a/b/c" nest left to right: the Frac for a/b becomes
            // the numerator of the next slash.
            s = na;
        }
    }

    // two plain words around "/" (e.g. "width/height") are text, not a fraction
    static bool Word(Piece p)
        => p.Kind == Kind.Ident && p.Raw.Length >= 4 && !Symbols.Contains(p.Raw) && p.Raw.All(char.IsLetter);

    // a fraction part is shown without its parentheses
    static string Operand(Piece p)
    {
        // A group loses its parentheses inside a fraction unless it carries a power or raised mark
        // or holds a run of three lower-case letters, so "(a-b)/x" puts a-b over x without
        // brackets.
        if (p.Kind == Kind.Group && p.Sup.Length == 0 && p.Post.Length == 0
            && !System.Text.RegularExpressions.Regex.IsMatch(p.Raw, "[a-z]{3,}"))
            return Render(p.Inner!);                // a pair of parentheses is redundant here
        // a bare one-letter name is set in italics: (a-b)/x
        if (p.Kind == Kind.Ident && p.Raw.Length == 1)
            return "<i>" + WebUtility.HtmlEncode(p.Raw) + "</i>" + p.Post + (p.Sup.Length > 0 ? "<sup>" + p.Sup + "</sup>" : "");
        return Render(new List<Piece> { p });
    }

    // set the value that a chain "x = ... = value unit" arrives at in bold;
    // an inequality after it ends the search
    static void MarkResult(List<Piece> list)
    {
        // first and end bound the chosen value; each later qualifying "=" overwrites them, so the
        // last value on the line wins unless an inequality stops the search.
        int first = -1, end = -1, start = 0;
        for (int k = 0; k < list.Count; k++)
        {
            var p = list[k];
            if (p.Kind == Kind.Op && (p.Raw == ";" || p.Raw == "→" || p.Raw == "," || p.Raw == ":"))
            { start = k + 1; continue; }
            if (p.Kind != Kind.Op || p.Raw != "=") continue;
            int e = -1;
            // e is the previous "=" in the same clause, so the first "=" of a clause never marks
            // anything and a bare "x = 5" gets no bold.
            for (int j = k - 1; j >= start; j--) if (list[j].Kind == Kind.Op && list[j].Raw == "=") { e = j; break; }
            if (e < 0) continue;
            bool symbols = true;
            // A lower-case word of three or more letters that is neither a symbol nor a unit, such
            // as "compact", between the two equals signs rules out marking the value.
            for (int j = e + 1; j < k; j++)
                if (list[j].Kind == Kind.Ident && list[j].Raw.Length >= 3 && !Symbols.Contains(list[j].Raw)
                    && !Units.Contains(list[j].Raw) && System.Text.RegularExpressions.Regex.IsMatch(list[j].Raw, "^[a-z]{3,}"))
                { symbols = false; break; }
            if (!symbols) continue;                 // a law or a classification, not a value
            int n = k + 1; while (n < list.Count && list[n].Kind == Kind.Space) n++;
            // The value must start with a Num right after the "=", so a fraction, group or name
            // there is not bolded.
            if (n >= list.Count || list[n].Kind != Kind.Num) continue;
            int last = n;                           // the number and the unit given with it
            for (int j = n + 1; j < list.Count; j++)
            {
                int m = j; while (m < list.Count && list[m].Kind == Kind.Space) m++;
                if (m >= list.Count) break;
                var u = list[m];
                // Units join the value when they are at most one space after the number or right
                // after an operator, and a "·" or "/" touching the previous piece and followed by
                // a unit is stepped over, so "= 12.5 kN·m" bolds "12.5 kN·m".
                if (u.Kind == Kind.Ident && Units.Contains(u.Raw.TrimEnd('²', '³', '⁴'))
                    && (m == n + 1 || m == n + 2 || list[m - 1].Kind == Kind.Op)) { last = m; j = m; }
                else if (u.Kind == Kind.Op && (u.Raw == "·" || u.Raw == "/") && m == j
                         && m + 1 < list.Count && list[m + 1].Kind == Kind.Ident
                         && Units.Contains(list[m + 1].Raw.TrimEnd('²', '³', '⁴'))) j = m;
                else break;
            }
            // the number goes on as an expression, so it is not the result
            int after = last + 1; while (after < list.Count && list[after].Kind == Kind.Space) after++;
            if (after < list.Count && (list[after].Raw == "/" || list[after].Raw == "×" || list[after].Raw == "·"
                                      || list[after].Raw == "+" || list[after].Raw == "−")) continue;
            first = n; end = last;
            if (after < list.Count && "≤≥<>".IndexOf(list[after].Raw[0]) >= 0 && list[after].Kind == Kind.Op)
                break;                              // an inequality always comes last on the line
        }
        if (first < 0) return;
        // The closing marker goes in first at end + 1, so inserting the opening marker at first
        // does not shift it; both markers have empty Raw and are written as raw Html by Render.
        list.Insert(end + 1, new Piece { Kind = Kind.Text, Html = "</b>", Raw = "" });
        list.Insert(first, new Piece { Kind = Kind.Text, Html = "<b class=\"res\">", Raw = "" });
    }

    // ---------------- rendering ----------------

    static string Render(List<Piece> list)
    {
        var sb = new StringBuilder();
        for (int k = 0; k < list.Count; k++)
        {
            var p = list[k];
            switch (p.Kind)
            {
                case Kind.Space: sb.Append(WebUtility.HtmlEncode(p.Raw)); break;
                case Kind.Group: sb.Append(p.Open).Append(Render(p.Inner!)).Append(p.Close); break;
                case Kind.Ident:
                    // a single letter between math operators is a math symbol
                    if (p.Raw.Length == 1 && !Symbols.Contains(p.Raw) && NextToMath(list, k)
                        && !UnitAfterUnit(list, k) && !UnitBeforeUnit(list, k))
                        sb.Append("<i>").Append(WebUtility.HtmlEncode(p.Raw)).Append("</i>");
                    else sb.Append(p.Html);
                    break;
                case Kind.Op:
                    // A root sign takes the atom directly after it, with no space, as its
                    // argument; that piece is consumed here and Operand drops its parentheses, so
                    // "√(a+b)" draws a+b under the sign.
                    if (p.Raw == "√" && k + 1 < list.Count && list[k + 1].Atom)
                    {
                        var arg = list[k + 1];
                        sb.Append("<span class=\"rad\"><span class=\"rad-sign\">√</span><span class=\"rad-in\">")
                          .Append(Operand(arg)).Append("</span></span>");
                        k++;
                    }
                    else sb.Append(WebUtility.HtmlEncode(p.Raw));
                    break;
                // Text pieces hold either markup set by MarkResult, written raw, or literal
                // characters, which are encoded.
                case Kind.Text: sb.Append(p.Html.Length > 0 ? p.Html : WebUtility.HtmlEncode(p.Raw)); break;
                // Num, Greek and Frac use their prepared Html; a Clause has none and falls back to
                // its encoded Raw.
                default: sb.Append(p.Html.Length > 0 ? p.Html : WebUtility.HtmlEncode(p.Raw)); break;
            }
            // Post was encoded at parse time and Sup is already rendered, so both are appended raw
            // after any kind of piece, which keeps powers on groups such as "(a+b)²".
            if (p.Post.Length > 0) sb.Append(p.Post);
            if (p.Sup.Length > 0) sb.Append("<sup>").Append(p.Sup).Append("</sup>");
        }
        return sb.ToString();
    }

    // "mm²/mm": the second "mm" must not be italicised as a variable
    static bool UnitAfterUnit(List<Piece> list, int k)
    {
        // The "m" in "kN·m" is a unit after a "·" and another unit, so it stays upright although
        // "·" is a math operator.
        if (!Units.Contains(list[k].Raw.TrimEnd('²', '³', '⁴'))) return false;
        if (k < 2 || list[k - 1].Kind != Kind.Op || (list[k - 1].Raw != "·" && list[k - 1].Raw != "/")) return false;
        var prev = list[k - 2];
        return (prev.Kind == Kind.Ident && Units.Contains(prev.Raw.TrimEnd('²', '³', '⁴')))
               || (prev.Kind == Kind.Text && prev.Html == "<b class=\"res\">");   // inside the bold result
    }

    // "m/s": a unit followed by another unit must stay a unit
    static bool UnitBeforeUnit(List<Piece> list, int k)
    {
        // The "m" in "m/s" is a unit followed by "/" and another unit, so it stays upright as
        // well.
        if (!Units.Contains(list[k].Raw.TrimEnd('²', '³', '⁴'))) return false;
        if (k + 2 >= list.Count || list[k + 1].Kind != Kind.Op || (list[k + 1].Raw != "·" && list[k + 1].Raw != "/")) return false;
        var next = list[k + 2];
        return next.Kind == Kind.Ident && Units.Contains(next.Raw.TrimEnd('²', '³', '⁴'));
    }

    // True if this piece takes part in a mathematical expression, not in ordinary text.
    static bool NextToMath(List<Piece> list, int k)
    {
        // Spaces are skipped on both sides, so "a + b" counts the same as "a+b".
        int a = k - 1; while (a >= 0 && list[a].Kind == Kind.Space) a--;
        int b = k + 1; while (b < list.Count && list[b].Kind == Kind.Space) b++;
        bool left = a >= 0 && ((list[a].Kind == Kind.Op && MathOps.IndexOf(list[a].Raw[0]) >= 0)
                               || list[a].Kind == Kind.Frac);
        bool right = b < list.Count && ((list[b].Kind == Kind.Op && MathOps.IndexOf(list[b].Raw[0]) >= 0)
                                        || list[b].Kind == Kind.Frac);
        // an exponent or a raised mark is mathematical
        if (list[k].Sup.Length > 0 || list[k].Post.Length > 0) return true;
        return left || right;
    }

    // Greek letters used as symbols
    const string Greek = "αβγδεζηθικλμνξπρσςτυφχψωΓΔΘΛΞΠΣΦΨΩ";

    // raised characters that attach to the piece before them
    const string Raised = "²³⁴⁰¹⁵⁶⁷⁸⁹⁺⁻";

    // characters that belong to a mathematical expression, not to prose
    const string MathOps = "=+−-·×/≤≥<>^√≈";
}
