/*
 * Enumerations for application access: an obsolete list of app kinds, and the four statuses
 * returned by GetAppAccessStatus, each with a French display label.
 */
using System.ComponentModel;

namespace norroZo.Core
{
    public enum AppTypeObsolete
    {
        ServiceRep,
        PolarisPlus,
        WebCatalog,
        WebConnect,
        MetaCentral,
        BarCode,
        PolarisRayonnage
    }

    public enum MetierAppStatus
    {
        [Description("En cours d'association")]
        EnCoursAssociation,
        [Description("Active")]
        Active,
        [Description("Suspendue")]
        Suspendue,
        [Description("Expirée")]
        Expire
    }
}
