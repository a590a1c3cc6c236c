namespace umbraco.ACSExtensions
{
    /// <summary>
    /// A member group; one group stands under several identity providers, so two with the same id
    /// and name are equal.
    /// </summary>
    public class MemberGroupInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as MemberGroupInfo;
            return other != null && other.Id == this.Id && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
