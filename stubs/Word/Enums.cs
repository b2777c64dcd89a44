/*
 * Stand-in for Word's interop (not Word): the enumerations the add-in names. Language ids are
 * Windows locale ids, as the add-in casts them from numbers.
 */
namespace Microsoft.Office.Interop.Word
{
    public enum WdCollapseDirection { wdCollapseEnd, wdCollapseStart }
    public enum WdCaptionPosition { wdCaptionPositionAbove, wdCaptionPositionBelow }
    public enum WdFieldType { wdFieldRef, wdFieldSequence }
    public enum WdUnits { wdCharacter }
    public enum WdFindWrap { wdFindStop }
    public enum WdReplace { wdReplaceNone, wdReplaceAll }
    public enum WdLanguageID { wdEnglishUS = 1033, wdHebrew = 1037 }
    public enum WdReadingOrder { wdReadingOrderRtl, wdReadingOrderLtr }
    public enum WdInformation { wdWithInTable }
    public enum WdReferenceKind { wdOnlyLabelAndNumber }
}
