/*
 * Data type wrapper whose typed getDelegate hides the base one. The interface form returns the
 * base delegate through as, which gives null when it is not an IDataType.
 */
using Fuml.Syntax.SimpleClassifiers;

namespace Fuml.Elbenix.Repository.Model
{

    public class DataType : Classifier, IDataType
    {
        private Fuml.Syntax.SimpleClassifiers.DataType dataType;

        public DataType(Fuml.Syntax.SimpleClassifiers.DataType dataType, IRepositoryArtifact artifact) : base(dataType, artifact) {
            this.dataType = dataType;


        }

        public new Fuml.Syntax.SimpleClassifiers.DataType getDelegate() 
        {
            return dataType;

        }

        IDataType IDataType.getDelegate()
        {
            return base.getDelegate() as IDataType;
        }
    }
}
