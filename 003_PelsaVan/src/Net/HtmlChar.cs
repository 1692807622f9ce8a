/*
 * Named HTML character references: each member is an entity name, and its value is that
 * character's Unicode code point. Casting a member to char gives the character itself. Names keep
 * HTML's case, so names that differ only in case are separate members with different values.
 */
namespace PelsaVan.Net
{
    public enum HtmlChar
    {
        amp = 38, brvbar = 166, micro = 181, permil = 0x2030, 
        /* ターゲットの文字セットにない記号 */
        curren = 164, euro = 0x20AC, cent = 162, pound = 163, yen = 165, copy = 169, reg = 174, trade = 0x2122,
        /// <summary>
        /// Single arrows are lowercase names at 0x2190 to 0x2194. Double arrows use the same names
        /// with a capital letter at 0x21D0 to 0x21D4, so uarr and uArr differ only by case.
        /// </summary>
        uarr = 0x2191, rarr = 0x2192, darr = 0x2193, larr = 0x2190, harr = 0x2194,
        uArr = 0x21D1, rArr = 0x21D2, dArr = 0x21D3, lArr = 0x21D0, hArr = 0x21D4,
        spades = 0x2660, clubs = 0x2663, hearts = 0x2665, diams = 0x2666,
        /* 一般的な記号、結合分音記号 */
        ordf = 170, ordm = 186, sup1 = 185, sup2 = 178, sup3 = 179, frac12 = 189, frac14 = 188, frac34 = 190,
        middot = 183, iexcl = 161,
        /* 引用符、インフレクション  */
        quot = 34, lsquo = 0x2018, rsquo = 0x2019, ldquo = 0x201C, rdquo = 0x201D, laquo = 171, raquo = 187,
        /* 空白スペース */
        nbsp = 160, emsp = 0x2003, ensp = 0x2002, thinsp = 0x2009, mdash = 0x2014, ndash = 0x2013,
        /// <summary>
        /// shy is the soft hyphen, 173, which shows only where a line breaks.
        /// </summary>
        shy = 173,
        bull = 0x2022, para = 182, sect = 167, dagger = 0x2020, Dagger = 0x2021, hellip = 0x2026, loz = 0x25CA,
        /* 数学記号  */
        infin = 0x221E, radic = 0x221A, minus = 0x2212, plusmn = 177, times = 215, divide = 247, ne = 0x2260, asymp = 0x2248, cong = 0x2245, 
        /// <summary>
        /// int_ stands for the entity int, which is a C# keyword. The and, or and not below need no
        /// suffix because they are only contextual keywords.
        /// </summary>
        gt = 62, lt = 60, ge = 0x2265, le = 0x2264, fnof = 402, prop = 0x221D, prime = 0x2032, Prime = 0x2033, int_ = 0x222B, part = 0x2202, nabla = 0x2207, sum = 0x2211, prod = 0x220F,
        image = 0x2111, real = 0x211C, weierp = 0x2118, 
        sim = 0x223C, there4 = 0x2234, piv = 0x03D6, ang = 0x2220, deg = 176, perp = 0x22A5, equiv = 0x2261, not = 172, 
        forall = 0x2200, exist = 0x2203, and = 0x2227, or = 0x2228, empty = 0x2205, cap = 0x2229, cup = 0x222A,
        isin = 0x2208, notin = 0x2209, ni = 0x220B, sub = 0x2282, sup = 0x2283, nsub = 0x2284, sube = 0x2286, supe = 0x2287,
        sdot = 0x22C5, lowast = 0x2217, oplus = 0x2295, otimes = 0x2297,
        lceil = 0x2308, lfloor = 0x230A, rceil = 0x2309, rfloor = 0x230B,
        /// <summary>
        /// circ and tilde are the spacing modifier letters at 0x02C6 and 0x02DC, not the ASCII
        /// characters.
        /// </summary>
        acute = 180, cedil = 184, circ = 0x02C6, macr = 175, tilde = 0x02DC, uml = 168,
        /* 欧文発音記号など */
        aacute = 225, Aacute = 193, acirc = 226, Acirc = 194, aelig = 230, AElig = 198, agrave = 224, Agrave = 192,
        aring = 229, Aring = 197, atilde = 227, Atilde = 195, auml = 228, Auml = 196, ccedil = 231, Ccedil = 199,
        eacute = 233, Eacute = 201, ecirc = 234, Ecirc = 202, egrave = 232, Egrave = 200, eth = 240, ETH = 208,
        euml = 235, Euml = 203, iacute = 237, Iacute = 205, icirc = 238, Icirc = 206, igrave = 236, Igrave = 204,
        iuml = 239, Iuml = 207, ntilde = 241, Ntilde = 209, oacute = 243, Oacute = 211, ocirc = 244, Ocirc = 212, 
        ograve = 242, Ograve = 210, oslash = 248, Oslash = 216, otilde = 245, Otilde = 213, ouml = 246, Ouml = 214, 
        oelig = 0x0153, OElig = 0x0152, szlig = 223, scaron = 0x0161, Scaron = 0x0160, thorn = 254, THORN = 222, 
        uacute = 250, Uacute = 218, ucirc = 251, Ucirc = 219, ugrave = 249, Ugrave = 217, uuml = 252, Uuml = 220, 
        yacute = 253, Yacute = 221, yuml = 255, Yuml = 0x0178,
        /* ギリシャ文字 */
        Alpha = 0x0391, alpha = 0x03B1, Beta = 0x0392, beta = 0x03B2, Gamma = 0x0393, gamma = 0x03B3, Delta = 0x0394, delta = 0x03B4, 
        Epsilon = 0x0395, epsilon = 0x03B5, Zeta = 0x0396, zeta = 0x03B6, Eta = 0x0397, eta = 0x03B7, 
        Theta = 0x0398, theta = 0x03B8, Iota = 0x0399, iota = 0x03B9, Kappa = 0x039A, kappa = 0x03BA, Lambda = 0x039B, lambda = 0x03BB, 
        Mu = 0x039C, mu = 0x03BC, Nu = 0x039D, nu = 0x03BD, Xi = 0x039E, xi = 0x03BE, Omicron = 0x039F, omicron = 0x03BF, 
        Pi = 0x03A0, pi = 0x03C0, Rho = 0x03A1, rho = 0x03C1, Sigma = 0x03A3, sigma = 0x03C3, Tau = 0x03A4, tau = 0x03C4, 
        Upsilon = 0x03A5, upsilon = 0x03C5, Phi = 0x03A6, phi = 0x03C6, Chi = 0x03A7, chi = 0x03C7, Psi = 0x03A8, psi = 0x03C8, 
        Omega = 0x03A9, omega = 0x03C9, MathSmallG = 609,
    }
}
