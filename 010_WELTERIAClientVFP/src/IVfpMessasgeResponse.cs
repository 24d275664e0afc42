namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// The response VFP code fills in: one of the With… calls sets its content.
    /// </summary>
    public interface IVfpMessasgeResponse
    {
        IVfpMessageHeaders Headers { get; }

        IVfpObjectWriter WithMappedEntity(object[] entityValues, IVfpEntityMapper entityMapper);

        IVfpObjectWriter WithEntity(object[] entityValues, object[,] fieldStructure);

        IVfpObjectWriter WithObject();

        IVfpListWriter WithList();

        void WithString(object value);

        void WithNumber(object value);

        void WithBoolean(object value);
    }
}
