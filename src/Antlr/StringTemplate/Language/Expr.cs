namespace Antlr.StringTemplate.Language
{
	/// <summary>
	/// Base for a template expression node; subclasses supply Write and share the
	/// enclosing-template and indentation state.
	/// </summary>
	public abstract class Expr {
		public Expr( StringTemplate enclosingTemplate ) {
			this.enclosingTemplate = enclosingTemplate;
		}

		/** Write out the expression.  Return the number of
		 *  characters written.
		 */
		public abstract int Write( StringTemplate self, IStringTemplateWriter output );

		// A C C E S S O R S / M U T A T O R S

		public virtual StringTemplate EnclosingTemplate {
			get { return enclosingTemplate; }
		}

		public virtual string Indentation {
			get { return indentation; }
			// Null by default, meaning no indentation has been assigned.
			set { indentation = value; }
		}

		// I N S TA N C E   V A R I A B L E S

		/** More than one template tree may be used to define the same
		 *  template (such as when you redefine a template in a group file);
		 *  therefore, we cannot have a pointer To the enclosing template
		 *  in the ast because each manipulation would affect self redefinition.
		 *  I need a dynamic attribute to point to the enclosing template.
		 */
		protected StringTemplate enclosingTemplate;

		/** A reference to any indentation string so that templates can be
		 *  constructed properly.  Would there ever be more than one per
		 *  expression?  Can't hurt to plan for that possibility.
		 */
		protected string indentation = null;
	}
}
