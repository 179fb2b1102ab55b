/*
 * Splits each sentence read from an inner token stream into words and hands them out one at a time
 * as tokens. Next picks one of three strategies by the processing type. Each strategy, once its
 * queue is empty, advances the inner stream and splits the new sentence with Split (longest
 * dictionary prefix first) and/or ReverseSplit (longest dictionary suffix first), queuing the
 * words in sentence order. Every later call dequeues one word. Dict must be set before the first
 * Next, because both split methods query it without a null check.
 */
namespace Zendarel.Analysis.TokenStreams
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Description of WordTokenStream.
	/// </summary>
	[Serializable]
	public class WordTokenStream : ITokenStream
	{
		private ITokenStream stream = null;        //输出的字词流
        /// <summary>
        /// Refilled only when empty, so every queued word belongs to the sentence that
        /// stream.Current still holds; Next relies on this to compute absolute offsets.
        /// </summary>
        private Queue<WordInfo> queue = null;  //存放中间结果的队列
        /// <summary>
        /// Set by the getNext methods to the word just dequeued; Next reads it straight afterwards
        /// to build currentToken.
        /// </summary>
        private WordInfo temp = null;		      //可以复用的临时变量
		private WordProcessType type = WordProcessType.Forward;    //切词方式：前向切词、后向切词、综合切词
		private Token currentToken;
		
		private IDictionary dict = null;            //字典
		/// <summary>
		/// 获取或设置字典对象
		/// </summary>
		public IDictionary Dict
		{
			get { return dict; }
			set { dict = value; }
		}
        
        private IWordPreprocessor preproc = null;   //预处理方法

        /// <summary>
        /// 获取或设置预处理方法
        /// </summary>
        public IWordPreprocessor Preproc
        {
            get { return preproc; }
            set { preproc = value; }
        }

        private int wordMaxLength = 0;  //最大匹配长度小于实际字典最大匹配长度只会提高切词精度，大于只会提高效率。

        /// <summary>
        /// 获取或设置字典最大匹配长度
        /// </summary>
        public int WordMaxLength
        {
            get { return wordMaxLength; }
            set { wordMaxLength = value; }
        }

        /// <summary>
        /// 产生一个词语切分流
        /// </summary>
        /// <remarks>目前设定的最大匹配长度为10，由实验结果得出这样的长度才比较有效率。提高或者减小若需要可以通过 <see cref="WordMaxLength"/> 属性来重置。</remarks>
        /// <param name="stream">语气词处理完成后的词流</param>
        /// <param name="type">切词方式：从前往后切分、从后往前切分、综合处理方式</param>
        public WordTokenStream(ITokenStream stream, WordProcessType type)
		{
            queue = new Queue<WordInfo>();
            currentToken = null;
			
			this.stream = stream;
			this.type = type;
            // Default chunk size for the Forward and Backward strategies; Both splits whole
            // sentences and ignores it.
            this.WordMaxLength = 10;
		}
		
		/// <summary>
		/// 移到下一个Token
		/// </summary>
		/// <returns>是否已经到了结束</returns>
		public bool Next()
		{
            bool ret;
			// When the inner stream is exhausted, ret is false and currentToken keeps the last
			// token produced.
			switch(type)
			{
				case WordProcessType.Forward:
					ret = getNextByForward();
					if(ret)
					    currentToken = new Token(temp.Keyword, stream.Current.Start + temp.Start, temp.Keyword.Length);
					break;
				case WordProcessType.Backward:
					ret = getNextByBackward();
					if(ret)
						currentToken = new Token(temp.Keyword, stream.Current.Start + temp.Start, temp.Keyword.Length);
					break;
				case WordProcessType.Both:
					ret = getNextByBoth();
                    if (ret)
                        currentToken = new Token(temp.Keyword, stream.Current.Start + temp.Start, temp.Keyword.Length);
					break;
				default:
					// Reached only for a WordProcessType value other than the three handled above.
					throw new Exceptions.ZendarelWordProcessException("A unknown word processing type was inputed.");
			}
			return ret;
		}
		
		/// <summary>
		/// 返回并弹出队列中的词语
		/// 若队列中的词语在结束, 则切换到下一个句子，直到没有下一个句子为止
		/// </summary>
		/// <returns>是否已经读到了最后</returns>
		private bool getNextByForward()
		{
            bool ret;
			if (queue.Count > 0)
			{
				temp = queue.Dequeue();
				ret = true;
			}
			else
			{
				// The loop body always returns. Recursing after the fill means a sentence that
				// yields no words (an empty keyword) leaves the queue empty, so the inner stream
				// advances again instead of ending early.
				while (stream.Next())
				{
					string sentence = stream.Current.Keyword;
					int n = 0;              //句子中旋转的坐标
					while (n < sentence.Length)
					{
						// The sentence is cut into windows of at most WordMaxLength characters,
						// each split on its own. For example, a 23-character sentence with length
						// 10 gives windows at n = 0, 10 and 20 of lengths 10, 10 and 3, and no
						// word spans a window boundary.
						string subsentence = sentence.Substring(n, (sentence.Length - n) <= WordMaxLength ? (sentence.Length - n) : WordMaxLength);
						WordInfo[] result = Split(subsentence, n);
						foreach(WordInfo w in result)
							queue.Enqueue(w);
						n += WordMaxLength;
					}
					return getNextByForward();
				}
				ret = false;
			}
			return ret;
		}

        /// <summary>
        /// 返回并弹出队列中的词语；
        /// 若队列中的词语在结束, 则切换到下一个句子，直到没有下一个句子为止
        /// </summary>
        /// <returns>是否已经读到了最后</returns>
		private bool getNextByBackward()
		{
            bool ret;
			if (queue.Count > 0)
			{
				temp = queue.Dequeue();
				ret = true;
			}
			else
			{
				while (stream.Next())
				{
					string sentence = stream.Current.Keyword;
                    Stack<WordInfo> stackWord = new Stack<WordInfo>(); //临时队列，与queue相反顺序
					// Windows are taken from the end. With a 23-character sentence and length 10,
					// n runs 23, 13, 3, giving windows [13,23), [3,13) and [0,3).
					int n = sentence.Length;         //句子中旋转的坐标
                    while (n > 0)   //由后往前切分
					{
                        int start = n - WordMaxLength < 0 ? 0 : n - WordMaxLength;
						string subsentence = sentence.Substring(start, n - start);
						// ReverseSplit takes the window's end index as its base and returns words
						// last to first.
						WordInfo[] result = ReverseSplit(subsentence, n);
						foreach(WordInfo w in result)
                            stackWord.Push(w);	//从后往前切分，词语按反方向入栈
						n -= WordMaxLength;
					}
                    // Words were pushed last window first and, within a window, last word first,
                    // so popping the stack yields them in sentence order.
                    while (stackWord.Count > 0) //将词语加入队列中
                        queue.Enqueue(stackWord.Pop());
					return getNextByBackward();
				}
				ret = false;
			}
			return ret;
		}

        /// <summary>
        /// 返回并弹出队列中的词语；
        /// 若队列中的词语在结束, 则切换到下一个句子，直到没有下一个句子为止
        /// </summary>
        /// <returns>是否已经读到了最后</returns>
		private bool getNextByBoth()
        {
            bool ret;
			if (queue.Count > 0)
			{
				temp = queue.Dequeue();
				ret = true;
			}
			else
			{
				while (stream.Next()) //切换到下一个句子
				{
					string sentence = stream.Current.Keyword;
					// Both directions run over the whole sentence with no windowing.
					WordInfo[] partFirst = Split(sentence, 0);
					WordInfo[] partLast = ReverseSplit(sentence, sentence.Length);
					// The split with fewer words wins; on a tie the forward split is used.
					if (partFirst.Length <= partLast.Length)//综合向前向后策略
                    {
						foreach (WordInfo s in partFirst)
							queue.Enqueue(s);
                    }
					else
                    {
						// ReverseSplit returns words last to first, so walking the array backwards
						// queues them in sentence order.
						for (int i = partLast.Length - 1; i >= 0 ; i--)
							queue.Enqueue(partLast[i]);
                    }
					return getNextByBoth();
				}
				ret = false;
			}
			return ret;
        }
		
		/// <summary>
		/// （当sentence的第一个字符在词库中时或只有一个字符时，将其加入结果集合内（无论它是不是词）；否则，不将sentence收到结果集合内）：
        /// 当sentence的第一个字符如果在词库中，那么判断后续的每一个连续字符串（sentenc.SubString(0,i), i+=1）是否有字典第一个字符开始词汇与其相同，如果依然相同，则跳过；
        /// 没有相同，那么 result.add(sentence.subString(0,i-1))；sentence = sentence.subString(i);递归。
		/// </summary>
        /// <param name="sentence">需要处理的语句</param>
        /// <param name="baseIndex">基础坐标值</param>
        /// <returns>词语队列，同时包括start、keyword两个信息</returns>
		private WordInfo[] Split(string sentence, int baseIndex)
		{
			List<WordInfo> result = new List<WordInfo>();
			string word = "";
		    	
			// Tries the longest prefix first and shrinks it one character at a time. For "ABC"
			// with "ab" in the dictionary: "ABC" misses, "AB" matches, and the recursion then
			// splits "C" at baseIndex + 2, giving [AB@0, C@2].
			for(int i = sentence.Length; i > 0; i--)
			{
				word = sentence.Substring(0, i);
                WordInfo w;
				// Lookup is case-insensitive only in that the candidate is lowercased, so
				// dictionary entries have to be stored in lowercase to match.
				if (Dict.Contains(word.ToLower()))
				{
					w.Keyword = word;
					w.Start = baseIndex;
					result.Add(w);
					break;
				}

                // A single character is always accepted, so a non-empty sentence always yields a
                // word and the recursion below always makes progress.
                if(word.Length == 1)  //在索引过程中，有些特殊字符会在 WordTokenStream 类中被过滤掉
                {
                    w.Keyword = word;
                    w.Start = baseIndex;
                    result.Add(w);
                    break;
                }

                if (this.Preproc != null && this.Preproc.IsKeyword(word))
                {
                    w.Keyword = word;
                    w.Start = baseIndex;
                    result.Add(w);
                    break;
                }
			}
			// When sentence is empty, the loop never runs and word stays empty. The recursion ends
			// here with an empty result.
			if(sentence.Length > 0)
			    result.AddRange(Split(sentence.Substring(word.Length), baseIndex + word.Length));

			return result.ToArray();
		}
        /// <summary>
        /// （当sentence的第一个字符在词库中时或只有一个字符时，将其加入结果集合内（无论它是不是词）；否则，不将sentence收到结果集合内）：
        /// 当sentence的第一个字符如果在词库中，那么判断后续的每一个连续字符串（sentenc.SubString(sentence - i,sentence-1))是否有字典最后一个字汇与其相同，如果依然相同，则跳过；
        /// 没有相同，那么 result.add(sentence.subString(sentence-i+1));sentence = sentence.subString(0, sentence-i+1)；递归。
        /// </summary>
        /// <param name="sentence">需要增加的语句</param>
        /// <param name="baseIndex">基础坐标值</param>
        /// <returns>词语队列，同时包括start、keyword两个信息</returns>
		private WordInfo[] ReverseSplit(string sentence, int baseIndex)
		{
			List<WordInfo> result = new List<WordInfo>();
			string word = "";
			int n = 0;
			// n is the number of leading characters dropped, so the longest suffix is tried first.
			// For "ABC" at baseIndex 3 with "bc" in the dictionary: n = 0 "ABC" misses, and n = 1
			// "BC" matches with Start 1.
			while (n < sentence.Length)
			{
				word = sentence.Substring(n);
                WordInfo w;
				if (Dict.Contains(word.ToLower()))
				{
					w.Keyword = word;
					// baseIndex is the end position of sentence, so the word starts its own length
					// before it.
					w.Start = baseIndex - word.Length;
					result.Add(w);
					break;
				}

                if (word.Length == 1)   //在索引过程中，有些特殊字符会在 WordTokenStream 类中被过滤掉
                {
                    w.Keyword = word;
                    w.Start = baseIndex - word.Length;
                    result.Add(w);
                    break;
                }

                if (this.Preproc != null && this.Preproc.IsKeyword(word))
                {
                    w.Keyword = word;
                    w.Start = baseIndex - word.Length;
                    result.Add(w);
                    break;
                }

				n++;
			}
			// Recurses on what is left before the matched suffix, with the end moved back. In the
			// example this is "A" at baseIndex 1, so results come out last word first.
			if(sentence.Length > 0)
			    result.AddRange(ReverseSplit(sentence.Substring(0, sentence.Length - word.Length), baseIndex - word.Length));
			
			return result.ToArray();
		}
		
		/// <summary>
		/// 当前返回的词语
		/// </summary>
		public Token Current
		{
		    get { return currentToken; }
		}

        /// <summary>
        /// 关闭输入的token流并清除容器
        /// </summary>
        public void Close()
        {
            // Words still queued are discarded, and the inner stream is closed too.
            stream.Close();
            queue.Clear();
        }
		
		/// <summary>
		/// 释放对象所引用的资源
		/// </summary>
		public void Dispose()
		{
			Close();
			stream = null;
			queue = null;
			currentToken = null;
		}
	}
}
