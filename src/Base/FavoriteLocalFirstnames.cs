/*
 * Exposes one static set of common first names, mostly Czech ones written in lowercase without
 * diacritics plus a few English ones, for fast membership lookups.
 */
using System.Collections.Generic;

namespace ObdaLin.Base
{
    public static class FavoriteLocalFirstnames
    {
        /// <summary>
        /// The set is built once when the type initializes, and the property has no setter, though
        /// the set itself can still be changed. Repeated names in the initializer, such as hana or
        /// denisa, collapse into one entry. Lookups use the default case-sensitive comparer, so a
        /// name matches only in its stored casing; Elizabeth is the only capitalized entry.
        /// </summary>
        public static HashSet<string> TopNamesCZ { get; } = new HashSet<string>(new string[] { "jakub","eliska","jan","tereza","tomas","anna","adam","adela","matyas","natalie","filip","sofie","vojtech","kristyna","ondrej","ema","david","karolina","lukas","viktorie","matej","barbora","daniel","nela","martin","veronika","simon","lucie","dominik","katerina","petr","klara","stepan","marie","marek","laura","jiri","aneta","michal","julie","antonin","zuzana","vaclav","amalie","krystof","anezka","tobias","nikola","patrik","nikol","josef","sara","frantisek","emma","pavel","michaela","samuel","marketa","mikulas","gabriela","tadeas","vanesa","sebastian","alzbeta","oliver","ella","jachym","elena","jaroslav","magdalena","vit","rozalie","jonas","simona","michael","denisa","richard","elen","viktor","hana","alex","sabina","karel","liliana","miroslav","stepanka","matous","denisa","maxmilian","hana","jindrich","nina","kristian","elen","max","valerie","robin","eva","tobias","agata","radek","johana","elias","stela","denis","beata","nikolas","dominika","alexandr","simona","sebastian","ester","teodor","leontyna","milan","mia","eduard","andrea","erik","klaudie","nezjisteno","daniela","roman","monika","zdenek","izabela","albert","vendula","vilem","magdalena","maxim","josefina","damian","alice","radim","terezie","vitek","alena","diana","mariana","vincent","nella","ladislav","helena","stanislav","valentyna","nicolas","lenka","vladimir","sarka","ales","petra","hynek","vanessa","hugo","antonie","gabriel","emilie","adrian","rozarie","vaclava","julia", "Elizabeth", "john","thomas","george"});
    }
}
