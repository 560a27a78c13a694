// Namespaces that the first-commit files import (using) but whose types they do not use.
namespace RenviNex.Utilitaire.TacheCron.PlugIns { }
namespace RepCommon.TableClass { }
namespace RepMetier.Views { }
namespace RepMetier.Reporting { }
namespace RepMetier.Html.AutoDoc { }
namespace RepMetier.InterfaceBackOfice.ReportTemplateDocument { }
namespace RepMetier.Table.AutoDoc { }
namespace TemplateObjet.Client { }
namespace TemplateObjet.CodeBarre { }
namespace TemplateObjet.Metier { }
namespace TemplateObjet.SaisieSpecifique { }
namespace TemplateObjet.TaxeFiscale.Import { }
