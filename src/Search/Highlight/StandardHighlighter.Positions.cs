using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.Index;

namespace Zendarel.Search.Highlight
{
    public partial class StandardHighlighter
    {
        /// <summary>
        /// The hit's positions in the field (numbered by its place in the document's fields), each
        /// once, ordered by Start; the first count of them.
        /// </summary>
        private List<Position> GetPositionsByFieldName(string fieldName, int count)
        {
            IList<Field> fields = this._hit.GetDoc().Fields;
            int fieldIndex = 0;
            while (fieldIndex < fields.Count && fields[fieldIndex].Name != fieldName)
            {
                fieldIndex++;
            }

            List<Position> result = new List<Position>();
            foreach (Position position in this._hit.Positions)
            {
                if (position.FieldIndex == fieldIndex && !result.Contains(position))
                {
                    result.Add(position);
                }
            }
            result.Sort();
            return result.Count > count ? result.GetRange(0, count) : result;
        }
    }
}
