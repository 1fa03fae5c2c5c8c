/*
 * Defines word categories, each with a Russian caption in a DescriptionAttribute that
 * EnumToStringConverter shows in place of the member name.
 */
using System.ComponentModel;

namespace SIBAS_Application.Entities
{
    public enum ReactionType
    {
        /// <summary>
        /// ALL's caption reads "all parts of speech", unlike the single categories that follow it.
        /// </summary>
        [Description("Все части речи")]
        ALL,
        [Description("Существительное")]
        S,
        [Description("Прилагательное")]
        A,
        [Description("Числительное")]
        NUM,
        [Description("Числительное-прилагательное")]
        ANUM,
        [Description("Глагол")]
        V,
        [Description("Наречие")]
        ADV,
        [Description("Предикатив")]
        PRAEDIC,
        [Description("Вводное слово")]
        PARENTH,
        [Description("Местоимение-существительное")]
        SPRO,
        [Description("Местоимение-прилагательное")]
        APRO,
        [Description("Местоименное наречие")]
        ADVPRO,
        [Description("Местоимение-предикатив")]
        PRAEDICPRO,
        [Description("Предлог")]
        PR,
        [Description("Союз")]
        CONJ,
        [Description("Частица")]
        PART,
        [Description("Междометие")]
        INTJ,
        /// <summary>
        /// NULL's caption marks an unrecognised part of speech, so it is a category of its own
        /// rather than a missing value.
        /// </summary>
        [Description("Неопознанная часть речи")]
        NULL,
        [Description("Фраза")]
        PHRASE,
        /// <summary>
        /// COMP and PI carry their own names as captions, so the converter shows them as they are.
        /// </summary>
        [Description("COMP")]
        COMP,
        [Description("PI")]
        PI
    };
}
