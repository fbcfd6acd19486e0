/*
 * An operating system feature set that adds nothing beyond the shared mobile base.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public class ASCMMobileOperatingSystem : ASCMMobileBase
    {
    }
}
