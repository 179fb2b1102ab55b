/*
 * Turns a string into a chain of token streams. Paragraphs are split into sentences, which are
 * kept by a regular expression, and sentences are split into words using a dictionary, an optional
 * preprocessor and a maximum length. Optional expression and dictionary filters and lowercasing
 * are then stacked on top. The settings live in fields exposed as properties and are read each
 * time GetTokenStream wires a new chain, so a property change applies to chains built afterward.
 * The Field overload only unwraps a string value and hands it to the string overload.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.Analysis.Analyzers
{
    /// <summary>
    /// 标准分析器
    /// </summary>
    [Serializable]
    public class StandardAnalyzer : global::Zendarel.Analysis.IAnalyzer
    {
        // 字段
        private global::System.String sentenceAcceptExpr;
        /// <summary>
        /// Direction passed to the word stream's constructor; the constructor here sets it to
        /// Forward.
        /// </summary>
        private global::Zendarel.Analysis.WordProcessType wordProcType;
        private global::System.Collections.IDictionary wordDict;
        private global::System.Collections.IDictionary filterDict;
        private global::System.String filterExpr;
        private global::Zendarel.Analysis.IWordPreprocessor wordPreproc;
        /// <summary>
        /// Copied onto each new word stream; the constructor sets it to 10.
        /// </summary>
        private global::System.Int32 wordMaxLength;
        private global::System.Boolean toLowerCase;

        #region 属性

        /// <summary>
        /// 句子接受表达式
        /// </summary>
        public String SentenceAcceptExpr
        {
            get { return sentenceAcceptExpr; }
            set { sentenceAcceptExpr = value; }
        }

        /// <summary>
        /// 词语处理类型
        /// </summary>
        public Zendarel.Analysis.WordProcessType WordProcType
        {
            get { return wordProcType; }
            set { wordProcType = value; }
        }

        /// <summary>
        /// 词字典
        /// </summary>
        public System.Collections.IDictionary WordDict
        {
            get { return wordDict; }
            set { wordDict = value; }
        }

        /// <summary>
        /// 过滤字典
        /// </summary>
        public System.Collections.IDictionary FilterDict
        {
            get { return filterDict; }
            set { filterDict = value; }
        }

        /// <summary>
        /// 过滤表达式
        /// </summary>
        public String FilterExpr
        {
            get { return filterExpr; }
            set { filterExpr = value; }
        }

        /// <summary>
        /// 词语预处理器
        /// </summary>
        public global::Zendarel.Analysis.IWordPreprocessor WordPreproc
        {
            get { return wordPreproc; }
            set { wordPreproc = value; }
        }

        /// <summary>
        /// 词语的最大长度
        /// </summary>
        public int WordMaxLength
        {
            get { return wordMaxLength; }
            set { wordMaxLength = value; }
        }

        /// <summary>
        /// 转换为小写
        /// </summary>
        public bool ToLowerCase
        {
            get { return toLowerCase; }
            set { toLowerCase = value; }
        }

        #endregion

        #region 构造

        /// <summary>
        /// Defaults are forward word processing, lowercasing on and a maximum word length of 10.
        /// The word and filter dictionaries, the filter expression and the preprocessor stay null
        /// until set, which leaves both filters out of the chain.
        /// </summary>
        public StandardAnalyzer()
        {
            this.WordProcType = Analysis.WordProcessType.Forward;
            this.ToLowerCase = true;
            this.WordMaxLength = 10;

            // Accepts runs of CJK unified ideographs or ASCII letters, or runs of digits (the
            // paragraph stage already cuts at ',' and '.').
            this.SentenceAcceptExpr =
                @"((\p{IsCJKUnifiedIdeographs}|[a-zA-Z])+)|\d+([,.]\d+)*";               
        }

        #endregion

        #region IAnalyzer 成员

        /// <summary>
        /// 获取词流对象
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns>返回词流对象</returns>
        public global::Zendarel.Analysis.ITokenStream GetTokenStream(global::Zendarel.Documents.Field field)
        {
            // Only string values are tokenized; any other type, or a null Value, makes this return
            // null, so callers must check the result.
            if (field.Value is String)
            {
                return GetTokenStream(field.Value.ToString());
            }
            else
            {
                return null;
            }
        }

        public global::Zendarel.Analysis.ITokenStream GetTokenStream(string value)
        {
            // 段落
            ITokenStream stream = new global::Zendarel.Analysis.TokenStreams.ParagraphTokenStream(value);

            // 句子
            stream = new global::Zendarel.Analysis.TokenStreams.SentenceTokenStream(stream);
            (stream as global::Zendarel.Analysis.TokenStreams.SentenceTokenStream).AcceptExpr = SentenceAcceptExpr;

            // 词语
            stream = new global::Zendarel.Analysis.TokenStreams.WordTokenStream(stream, WordProcType);
            (stream as global::Zendarel.Analysis.TokenStreams.WordTokenStream).Dict = WordDict;
            (stream as global::Zendarel.Analysis.TokenStreams.WordTokenStream).Preproc = WordPreproc;
            (stream as global::Zendarel.Analysis.TokenStreams.WordTokenStream).WordMaxLength = WordMaxLength;

            // 过滤
            if (!string.IsNullOrEmpty(FilterExpr))
            {
                // Each stage wraps the previous one, so this filter sees the words the word stream
                // yields.
                stream = new global::Zendarel.Analysis.TokenStreams.ExprFilterStream(stream);
                (stream as global::Zendarel.Analysis.TokenStreams.ExprFilterStream).FilterExpr = FilterExpr;
            }
            // A null or empty filter dictionary adds no stage; when present, it wraps the
            // expression filter if that was added.
            if (FilterDict != null && FilterDict.Count > 0)
            {
                stream = new global::Zendarel.Analysis.TokenStreams.DictFilterStream(stream);
                (stream as global::Zendarel.Analysis.TokenStreams.DictFilterStream).FilterDict = FilterDict;
            }

            // 转换为小写
            if (ToLowerCase)
            {
                // Lowercasing comes last, so both filters see words in their original case.
                stream = new global::Zendarel.Analysis.TokenStreams.ToLowerTokenStream(stream);
            }

            // With every option set, the returned outermost stream is
            // ToLower(DictFilter(ExprFilter(Word(Sentence(Paragraph))))).
            return stream;
        }
        #endregion
    }
}
