namespace Zendarel.Collections.SQLite
{
    using System;
    using System.Collections;

    /// <summary>
    /// Pilha que e armazenada numa base SQLite.
    /// </summary>
    public class SQLiteStack : Stack
    {
        #region Atributos

        /// <summary>
        /// Every overridden Stack member forwards to this wrapper, so the storage inherited from
        /// Stack stays empty.
        /// </summary>
        private Stack stack;

        /// <summary>
        /// Kept apart from the wrapper because Flush, Rollback and Close are not Stack members and
        /// have to reach the list directly.
        /// </summary>
        private SQLiteList list;

        #endregion

        #region Metodos Estaticos

        /// <summary>
        /// Cria um novo arquivo pra ser usado na pilha
        /// </summary>
        /// <remarks>
        /// Se fileName for um ponteiro para outro arquivo, por exemplo: Data Source=c:\teste\arquivo.db;Version=3, entao overwrite nao tera efeito.
        /// </remarks>
        /// <param name="fileName">Nome do arquivo</param>
        /// <param name="overWrite">Se true, remove arquivos existentes com o mesmo nome.</param>
        /// <param name="extraPerformance">Se true, desliga flags de seguranca em troca de velocidade. Cuidado com esse recurso.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SQLiteStack Create(String fileName, Boolean overWrite, Boolean extraPerformance)
        {
            // The list returned here only creates the file and is closed right away; the stack
            // then opens its own list on the same file name.
            SQLiteList.Create(fileName, overWrite).Close();

            // extraPerformance applies only to the list the stack keeps, not to the creation step
            // above.
            return new SQLiteStack(fileName, extraPerformance);
        }

        /// <summary>
        /// Cria um novo arquivo pra ser usado na pilha
        /// </summary>
        /// <remarks>Se fileName for um ponteiro para outro arquivo, por exemplo: Data Source=c:\teste\arquivo.db;Version=3, entao overwrite nao tera efeito.</remarks>
        /// <param name="fileName">Nome do arquivo</param>
        /// <param name="overWrite">Se true, remove arquivos existentes com o mesmo nome.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SQLiteStack Create(String fileName, Boolean overWrite)
        {
            // extraPerformance defaults to false.
            return Create(fileName, overWrite, false);
        }

        /// <summary>
        /// Cria um novo arquivo pra ser usado na pilha
        /// </summary>
        /// <remarks>Se fileName for um ponteiro para outro arquivo, por exemplo: Data Source=c:\teste\arquivo.db;Version=3, entao overwrite nao tera efeito.</remarks>
        /// <param name="fileName">Nome do arquivo</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static SQLiteStack Create(String fileName)
        {
            // Both overWrite and extraPerformance default to false.
            return Create(fileName, false, false);
        }

        #endregion

        #region Construtor

        /// <summary>
        /// Constroi a classe
        /// </summary>
        /// <param name="fileName">Nome do arquivo para salvar os dados. Pode usar arquivos existentes</param>
        /// <param name="extraPerformance">Se true, desliga as seguranças do SQLite em troca de velocidade. Inicialmente desabilitado</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SQLiteStack(String fileName, Boolean extraPerformance)
        {
            // The wrapper is built over this list, so the list has to exist first.
            list = new SQLiteList(fileName, extraPerformance);

            // Assigned to a Stack field, so the wrapper is itself a Stack, and its Push, Pop and
            // other members supply what this class exposes.
            stack = new StackWrapper(list);
        }

        /// <summary>
        /// Constroi a classe
        /// </summary>
        /// <param name="fileName">Nome do arquivo para salvar os dados. Pode usar arquivos existentes</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SQLiteStack(String fileName) : this(fileName, false)
        {
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Remove todos os elementos da pilha
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Clear()
        {
            stack.Clear();
        }

        /// <summary>
        /// Faz um clone da pilha, os elemtos não são clonados
        /// </summary>
        /// <returns>Uma cópia da Pilha</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Object Clone()
        {
            // The result comes from the wrapper, so its type and storage are decided there, not by
            // this class.
            return stack.Clone();
        }

        /// <summary>
        /// Verifica se um objeto está na Pilha
        /// </summary>
        /// <param name="obj">Objeto a ser verificado</param>
        /// <returns>True se o objeto estiver na pilha, False caso contrario</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Boolean Contains(Object obj)
        {
            return stack.Contains(obj);
        }

        /// <summary>
        /// Copia o conteúdo da pilha para um Array. Faz uma cópia rasa de todos os elementos.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CopyTo(Array array, Int32 index)
        {
            stack.CopyTo(array, index);
        }

        /// <summary>
        /// Obtem a quantidade de elementos
        /// </summary>
        public override Int32 Count
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return stack.Count;
            }
        }

        /// <summary>
        /// Verifica se dois objetos são iguais
        /// </summary>
        /// <param name="obj">Objeto a ser comparado</param>
        /// <returns>Retorna se os objetos são iguais</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Boolean Equals(Object obj)
        {
            // Equals and GetHashCode both delegate to the same wrapper, which keeps the two
            // consistent with each other.
            return stack.Equals(obj);
        }

        /// <summary>
        /// Obtem o enumerador da pilha
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IEnumerator GetEnumerator()
        {
            return stack.GetEnumerator();
        }

        /// <summary>
        /// Obtem o HashCode deste objeto
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Int32 GetHashCode()
        {
            return stack.GetHashCode();
        }

        /// <summary>
        /// Retorna um valor que indica se a Pilha tem acesso sincronizado (é segura para threads).
        /// </summary>
        public override Boolean IsSynchronized
        {
            // Synchronization state comes from the wrapper, as does SyncRoot, so locking on
            // SyncRoot locks the wrapper's root and not this instance.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return stack.IsSynchronized; }
        }

        /// <summary>
        /// Retorna o item que fica no topo da Pilha sem removê-lo da Pilha
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Object Peek()
        {
            return stack.Peek();
        }

        /// <summary>
        /// Retorna o item que fica no topo da Pilha removendo-o da Pilha
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Object Pop()
        {
            return stack.Pop();
        }

        /// <summary>
        /// Insere um objeto no topo da Pilha
        /// </summary>
        /// <param name="obj">Objeto a ser inserido</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Push(Object obj)
        {
            stack.Push(obj);
        }

        /// <summary>
        /// Retorna o objeto usado para sincronizar o acesso à Pilha.
        /// </summary>
        public override Object SyncRoot
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return stack.SyncRoot; }
        }

        /// <summary>
        /// Copia os elementos da Pilha para um novo Array
        /// </summary>
        /// <returns>Cria um novo Array contendo os elementos da Pilha</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Object[] ToArray()
        {
            return stack.ToArray();
        }

        /// <summary>
        /// Transforma o objeto em texto
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override String ToString()
        {
            return stack.ToString();
        }

        /// <summary>
        /// Obriga a liberação do cache. Comita a operacação (somente se não houve nenhuma outra transação prévia).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Flush, Rollback and Close act on the list directly and are the only members not
            // routed through the wrapper.
            list.Flush();
        }

        /// <summary>
        /// Faz o rollback da operação. (somente se não houve nenhuma outra transação prévia). Não deve ser chamado se nao foi usado begin()
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Rollback()
        {
            list.Rollback();
        }

        /// <summary>
        /// Fecha a classe e liberar os recursos
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Only the list is closed; the wrapper stays referenced, so any later use of this
            // stack reaches a list that has already been closed.
            list.Close();
        }

        #endregion
    }
}
