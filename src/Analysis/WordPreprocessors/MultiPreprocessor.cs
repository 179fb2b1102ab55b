/*
 * Combines several word preprocessors and treats a word as a keyword as soon as any one of them
 * accepts it, asking them in the order given.
 */
using System;

namespace Zendarel.Analysis.WordPreprocessors
{
    [Serializable]
    public class MultiPreprocessor : IWordPreprocessor
    {
        IWordPreprocessor[] preproc = null;

        public MultiPreprocessor(params IWordPreprocessor[] preprocList)
        {
            preproc = preprocList;
        }

        public bool IsKeyword(string keyword)
        {
            // Stops at the first match, and with no preprocessors the result is false.
            foreach (IWordPreprocessor pr in preproc)
                if (pr.IsKeyword(keyword))
                    return true;
            return false;
        }
    }
}
