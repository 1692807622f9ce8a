/*
 * Contract for saving an object to, and loading it from, byte sequences.
 */
using PelsaVan.Collections.Generic;

namespace PelsaVan.IO
{
    public interface IByteConvertible
    {
        void SaveData(ISequenceSetter<byte> dataContainer);
        void LoadData(ISequenceCollection<byte> dataContainer);
    }
}
