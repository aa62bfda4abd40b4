namespace EType
{
    public static class ETypeLib
    {
        // SKELETON: the EType helper fills this in
        public static void Init() { }
    }
}
