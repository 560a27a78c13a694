namespace RepCommon
{
    public static class ConstantesTechniques
    {
        // Les 14 bits bas d'un numéro interne portent le NUR du poste qui l'a créé.
        public const long MaskNoInterne = 16383;
    }
}
