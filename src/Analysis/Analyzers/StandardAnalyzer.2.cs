/*
 * Builds the token pipeline used to analyse text. Paragraphs are split into sentences and then
 * into words, optional expression and dictionary filters come next, and lowercasing is last. Each
 * property only holds a setting and is read when GetTokenStream runs, so a change affects streams
 * built afterwards, not ones already returned. Field input is handled only when its value is a
 * string.
 */
using System;
using System.Collections;
using Zendarel.Analysis.TokenStreams;
using Zendarel.Documents;
using System.Collections.Generic;

namespace Zendarel.Analysis.Analyzers
{
	/// <summary>
	/// 标准的文档域分析器类
	/// </summary>
	[Serializable]
	public class StandardAnalyzer : IAnalyzer
	{
		private string sentenceAcceptExpr;
		private WordProcessType wordProcType;
		private IDictionary wordDict;
		private IDictionary filterDict;
		private string filterExpr;
		private IWordPreprocessor wordPreproc;
		private int wordMaxLen;
		private bool toLowerCase;

		/// <summary>
		/// 获取或设置句子接受表达式
		/// </summary>
		public string SentenceAcceptExpr
		{
			get { return sentenceAcceptExpr; }
			set { sentenceAcceptExpr = value; }
		}

		/// <summary>
		/// 获取或设置分词处理方式
		/// </summary>
		public WordProcessType WordProcType
		{
			get { return wordProcType; }
			set { wordProcType = value; }
		}

		/// <summary>
		/// 获取或设置词典
		/// </summary>
		public IDictionary WordDict
		{
			get { return wordDict; }
			set { wordDict = value; }
		}

		/// <summary>
		/// 获取或设置过滤字典
		/// </summary>
		public IDictionary FilterDict
		{
			get { return filterDict; }
			set { filterDict = value; }
		}

		/// <summary>
		/// 获取或设置过滤表达式
		/// </summary>
		public string FilterExpr
		{
			get { return filterExpr; }
			set { filterExpr = value; }
		}

		/// <summary>
		/// 获取或设置词预处理对象
		/// </summary>
		public IWordPreprocessor WordPreproc
		{
			get { return wordPreproc; }
			set { wordPreproc = value; }
		}

		/// <summary>
		/// 获取或设置词的最大长度
		/// </summary>
		public int WordMaxLength
		{
			get { return wordMaxLen; }
			set { wordMaxLen = value; }
		}

		/// <summary>
		/// 获取或设置是否转换为小写
		/// </summary>
		public bool ToLowerCase
		{
			get { return toLowerCase; }
			set { toLowerCase = value; }
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public StandardAnalyzer()
		{
			// Defaults are forward word processing, lowercasing on and a maximum word length of
			// 10. The dictionaries and the filter expression stay null, so both filter stages are
			// skipped until they are set.
			WordProcType = WordProcessType.Forward;
			ToLowerCase = true;
			WordMaxLength = 10;
			SentenceAcceptExpr = "\\u000A|,|\\.|后|撰文|编辑";
		}

		/// <summary>
		/// 获取指定域的内容的记号流
		/// </summary>
		/// <param name="field">域</param>
		/// <returns>记号流</returns>
		public ITokenStream GetTokenStream(Field field)
		{
			// Any non-string field value gives null instead of a stream, so callers must check the
			// result before reading tokens.
			if (field.Value is string)
			{
				return GetTokenStream(field.Value.ToString());
			}
			return null;
		}

		/// <summary>
		/// 获取指定文本的记号流
		/// </summary>
		/// <param name="value">文本</param>
		/// <returns>记号流</returns>
		public ITokenStream GetTokenStream(string value)
		{
			// Each stage wraps the one before it and the outermost wrapper is returned, so tokens
			// are pulled through paragraph, sentence, word, filter and lowercase stages in that
			// order.
			ITokenStream stream = new ParagraphTokenStream(value);
			stream = new SentenceTokenStream(stream);
			(stream as SentenceTokenStream).AcceptExpr = SentenceAcceptExpr;

			// The dictionary, preprocessor and maximum length are handed over as they stand, null
			// included; this stream does no checking of them.
			stream = new WordTokenStream(stream, WordProcType);
			(stream as WordTokenStream).Dict = WordDict;
			(stream as WordTokenStream).Preproc = WordPreproc;
			(stream as WordTokenStream).WordMaxLength = WordMaxLength;

			// The expression filter is added only for a non-empty FilterExpr; null or "" leaves it
			// out of the chain.
			if (!string.IsNullOrEmpty(FilterExpr))
			{
				stream = new ExprFilterStream(stream);
				(stream as ExprFilterStream).FilterExpr = FilterExpr;
			}

			// An empty dictionary adds no stage, just as a null one does, so a filter dictionary
			// with zero entries filters nothing.
			if (FilterDict != null && FilterDict.Count > 0)
			{
				stream = new DictFilterStream(stream);
				(stream as DictFilterStream).FilterDict = FilterDict;
			}

			// Lowercasing wraps the filters, so both filters see tokens in their original casing.
			if (ToLowerCase)
			{
				stream = new ToLowerTokenStream(stream);
			}

			return stream;
		}
	}
}
