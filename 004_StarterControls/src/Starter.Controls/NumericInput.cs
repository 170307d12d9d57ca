using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace Starter.Controls
{
    /// <summary>
    /// TextBox for numbers in the current culture. While focused it holds ungrouped text; on losing
    /// focus it is clamped, padded to CasasDecimais and grouped by thousands.
    /// </summary>
    public sealed class NumericInput : System.Windows.Forms.TextBox
    {
        #region Membros Estáticos

        /// <summary>
        /// Read once per process, so a culture change after the type loads is not picked up.
        /// </summary>
        private static readonly string s_separadorDecimal = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        private static readonly string s_separadorMilhar = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

        private const string CategoryName = "Opções personalizadas";

        #endregion

        #region Contrutores

        public NumericInput()
        {
            if (!CampoInicializado)
            {
                Font = new Font("Microsoft Sans Serif", 9);
            
                TextAlign = HorizontalAlignment.Right;
                // Also sets MaxLength: 32767 has 5 digits, plus 1 group separator, giving 6
                // ("32.767").
                ValorMaximo = short.MaxValue;
                
                InitializeComponent();
                
                // Taken after the font is set, so the default text colour becomes the positive
                // colour.
                CorPositivo = ForeColor;
                CorNegativo = Color.Red;

                CampoInicializado = true;
            }
        }
               
        #endregion

        #region Campos

        [Category(CategoryName)]
        [DefaultValueAttribute(short.MaxValue)]
        private long _valorMaximo;

        [Category(CategoryName)]
        [DefaultValueAttribute(false)]
        private short _casasDecimais;
      
        #endregion        

        #region Propriedades

        /// <summary>
        /// Define o valor maximo suportado
        /// </summary>
        public long ValorMaximo
        {
            get
            {
                return this._valorMaximo;
            }
            set
            {
                this._valorMaximo = value;
                this.TratarMaxLength();
            }
        }
    
        /// <summary>
        /// Define a quantidade de casas decimais
        /// </summary>
        public short CasasDecimais
        {
            get
            {
                return this._casasDecimais;
            }
            set
            {
                this._casasDecimais = value;
                this.TratarMaxLength();
                // Reformats the current value so it shows the new number of decimal places.
                this.Valor = Double.Parse(this.FormatarValor(this.ConsistirValor(this.Valor.ToString())));
            }
        }
     
        /// <summary>
        /// Define se e permitido inserir numeros negativos
        /// </summary>
        [Category(CategoryName)]
        [DefaultValueAttribute(false)]
        public bool AceitaNegativo
        {
            get;
            set;
        }        

        /// <summary>
        /// Retorna se o controle e inicializado
        /// </summary>
        [Browsable(false)]
        [Category(CategoryName)]
        [DefaultValueAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CampoInicializado
        {
            get; 
            set;
        }       
     
        /// <summary>
        /// Define a cor quando o campo for negativo
        /// </summary>
        [Category(CategoryName)]
        public Color CorNegativo
        {
            get;
            set;
        }
       
        /// <summary>
        /// Define a cor quando o campo for positivo
        /// </summary>
        [Category(CategoryName)]
        public Color CorPositivo
        {
            get;
            set;
        }

        /// <summary>
        /// Propriedade oculta no designer, somente leitura
        /// </summary>
        [Browsable(false)]
        [Category(CategoryName)]
        [DefaultValueAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public int MaxLength
        {
            // Hides the settable base property, so the limit comes only from TratarMaxLength.
            get
            {
                return base.MaxLength;
            }
        }

        /// <summary>
        /// Propriedade oculta no designer, somente leitura
        /// </summary>
        [Browsable(false)]
        [Category(CategoryName)]
        [DefaultValueAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public bool Multiline
        {
            get
            {
                return base.Multiline;
            }
        }

        /// <summary>
        /// Define o valor do numeric input
        /// </summary>
        [Category(CategoryName)]
        [DefaultValue(0)]
        public double Valor
        {
            get
            {
                double valor;

                // Empty text, "-" or unparseable text reads as 0.
                Double.TryParse(this.Text, out valor);

                return valor;
            }
            set
            {
                // A fixed 15 decimals avoids exponent notation, and ConsistirValor then cuts the
                // extra digits.
                this.Text = this.FormatarValor(this.ConsistirValor(value.ToString("0.000000000000000")));
            }
        }

        #endregion
      
        #region Eventos

        /// <summary>
        /// Selecting everything lets the next key replace the whole value, which OnKeyPress allows
        /// even at MaxLength.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            this.SelectAll();
            base.OnClick(e);
        }

        protected override void OnCreateControl()
        {            
            // Clamp and pad first, because FormatarValor only inserts group separators.
            this.Text = this.ConsistirValor(this.Text);
            this.Text = this.FormatarValor(this.Text);
        }

        protected override void OnEnter(EventArgs e)
        {
            // Group separators are removed while editing and put back in OnLostFocus.
            this.Text = this.RemoverFormatacao(this.Text);
            base.OnEnter(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.Text = this.ConsistirValor(this.Text);
            this.Text = this.FormatarValor(this.Text);
            base.OnLostFocus(e);
        }                     
        
        /// <summary>
        /// Valida os caracteres digitados
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {            
            base.OnKeyPress(e);

            //Consiste o numero maximo de caracteres permitidos
            e.Handled = true;            

            //Teclas backspace, selecionar tudo (Ctrl+A), copiar (Ctrl+C), colar (Ctrl+V) e recortar (Ctrl+X) sao sempre aceitas
            if (e.KeyChar.Equals('\b') || e.KeyChar.Equals('\u0001') || e.KeyChar.Equals('\u0003') || e.KeyChar.Equals('\u0016') || e.KeyChar.Equals('\u0018'))
            {
                e.Handled = false;
                return;
            }

            //Caso for digitado menos (-) e a caixa for negativa
            if (e.KeyChar.Equals('-') && this.AceitaNegativo)
            {
                // Minus toggles the sign wherever the cursor is, without inserting a character.
                // The cursor then moves by one so it stays on the same digit.
                int posicaoCursor = this.SelectionStart;

                this.Text = this.AlterarSinal(this.Text);

                int novaPosicaoCursor;

                if (this.NumeroNegativo(this.Text))
                {
                    novaPosicaoCursor = posicaoCursor + 1;
                }
                else
                {
                    novaPosicaoCursor = posicaoCursor == 0 ? 0 : posicaoCursor - 1;
                }

                this.SelectionStart = novaPosicaoCursor;

                return;
            }

            // Digits are limited by MaxLength, except when the whole text is selected and about to
            // be replaced.
            if (this.Text.Replace("-", string.Empty).Length < this.MaxLength || this.SelectionLength == this.Text.Length)
            {
                if (e.KeyChar >= '0' && e.KeyChar <= '9')
                {
                    e.Handled = false;
                    return;
                }               
               
                // Assumes a one-character decimal separator, because Char.Parse throws for longer
                // strings.
                if (e.KeyChar.Equals(Char.Parse(s_separadorDecimal)))
                {
                    if (this.CasasDecimais > 0)
                        if (!this.Text.Contains(s_separadorDecimal) || this.SelectionLength == this.Text.Length)
                            e.Handled = false;              
                    return;
                }
            }         
        }

        /// <summary>
        /// Evento chamado quando o texto for alterado
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            // A minus anywhere but first, for example from a paste, is stripped. Setting Text here
            // re-enters this method, and that second pass finds no minus.
            if (this.Text.Length > 0 && this.Text != "-" && this.Text.Contains("-") && !this.NumeroNegativo(this.Text))
            {                
                int novaPosicaoCursor;

                int posicaoCursor = this.SelectionStart;

                this.Text = this.Text.Replace("-", string.Empty);

                if (this.NumeroNegativo(this.Text))
                {
                    novaPosicaoCursor = posicaoCursor + 1;
                }
                else
                {
                    novaPosicaoCursor = posicaoCursor == 0 ? 0 : posicaoCursor - 1;
                }

                this.SelectionStart = novaPosicaoCursor;
            }

            // The colour follows the sign on every change.
            if (!this.NumeroNegativo(this.Text))
            {
                this.ForeColor = this.CorPositivo;
            }
            else
            {
                this.ForeColor = this.CorNegativo;
            }

            base.OnTextChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Metodo utilizado para inicializar o componente
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }      

        /// <summary>
        /// Consiste o valor ajustando a quantidade de casas decimais
        /// </summary>
        private string ConsistirValor(string valor)
        {             
            // Example with CasasDecimais 2: "12,5" becomes "12,500000000000000" and is cut to
            // "12,50".
            short casasDecimais = this.CasasDecimais;
            bool negativo = false;

            //Caso o numero seja negativo, entao tira o sinal caso contrario continua
            if (this.NumeroNegativo(valor))
            {
                negativo = true;
                valor = valor.Substring(1);
            }

            double numero;
            // Unparseable or empty input becomes 0.
            Double.TryParse(valor, out numero);
            valor = numero.ToString("0.000000000000000");

            //Caso o numero seja maior que o suportado converte com o valor maximo
            if (Double.Parse(valor) > this.ValorMaximo)
            {
                // Only the magnitude is compared, so negatives clamp to -ValorMaximo. Example:
                // "32767" has no separator, and the loop pads it to "32767,00".
                valor = this.ValorMaximo.ToString();
            }

            //Consiste a quantidade de casas decimais     
            if (valor.Contains(s_separadorDecimal))
            {
                // Zeros still missing, which is CasasDecimais minus the digits after the
                // separator. It is negative when there are too many, and then the loop adds
                // nothing.
                casasDecimais = (short)(this.CasasDecimais - (valor.Length - valor.LastIndexOf(s_separadorDecimal)) + 1);
            }

            for (int i = 0; i < casasDecimais; i++)
            {
                if (!valor.Contains(s_separadorDecimal))
                    valor += s_separadorDecimal;

                valor += "0";
            }

            //Caso as casas decimais seja zero, remove o separador decimais
            if (this.CasasDecimais == 0 && valor.Contains(s_separadorDecimal))
            {
                // Example with CasasDecimais 0: "12,500000000000000" becomes "12".
                valor = valor.Substring(0, valor.IndexOf(s_separadorDecimal));
            }
            else if (this.CasasDecimais > 0 && ((valor.Length - valor.LastIndexOf(s_separadorDecimal)) - 1 > this.CasasDecimais))
            {
                // Extra digits are cut, not rounded.
                valor = valor.Substring(0, valor.LastIndexOf(s_separadorDecimal) + this.CasasDecimais + 1);
            }            
            
            //Caso negativo inclui na frente do valor
            return (negativo && Double.Parse(valor) != 0) ? string.Format("-{0}", valor) : valor;
        }         

        /// <summary>
        /// Remove o '(-)' e inclui ou exclui um numero negativo
        /// </summary>
        private string AlterarSinal(string valor)
        {
            // Empty text stays empty.
            if (valor.Length > 0)
            {
                if (this.NumeroNegativo(valor))
                {
                    valor = valor.Substring(1);
                }
                else
                {
                    // Zero or unparseable text never gets a sign.
                    if (Double.TryParse(valor, out double numero) && numero != 0)
                        valor = "-" + valor;
                }
            }
            return valor;
        }        

        /// <summary>
        /// Formata o valor
        /// </summary>
        private string FormatarValor(string valor)
        {
            // Example: "1234567,50" becomes "1.234.567,50".
            bool negativo = false;

            //Caso negativo remove
            if (this.NumeroNegativo(valor))
            {
                negativo = true;
                valor = valor.Substring(1);
            }            

            //Encontra o index da virgula ou recebe o tamanho da string
            int index = valor.Contains(s_separadorDecimal) ? valor.IndexOf(s_separadorDecimal) : valor.Length;

            //Insere o separado de milhar para cada 3 digitos
            for (int i = index - 1; (i - 2) > 0; i = i - 3)
            {
                // Inserting from right to left keeps the indexes of the digits still to group
                // unchanged.
                valor = string.Format("{0}{1}{2}", valor.Substring(0, i - 2), s_separadorMilhar, valor.Substring(i - 2));
            }            

            //Caso negativo inclui o sinal na frente do valor            
            return string.Format("{0}{1}", negativo ? "-" : string.Empty, valor);
        }        

        /// <summary>
        /// Verifica se e um numero negativo
        /// </summary>
        private bool NumeroNegativo(string valor)
        {
            // Only a leading minus counts as negative.
            return (valor.StartsWith("-"));
        }

        /// <summary>
        /// Remove a formatacao
        /// </summary>
        private string RemoverFormatacao(string valor)
        {
            // Only group separators are removed; the sign and the decimal separator stay.
            return valor.Replace(s_separadorMilhar, string.Empty);
        }

        /// <summary>
        /// Consiste a quantidade maxima de caracteres que iram aparece na tela
        /// </summary>
        private void TratarMaxLength()
        {
            //Calcula a quantidade de caractere baseado no valor maximo, (se tiver casa decimais, adiciona mais o separador decimal)
            base.MaxLength = this.ValorMaximo.ToString().Length + this.CasasDecimais + (this.CasasDecimais > 0 ? 1 : 0);

            //Adiciona mais um caractere para o separador de milhar
            if (this.ValorMaximo.ToString().Length % 3 != 0)
            {
                // Example: 32767 with 2 decimals is 5 + 2 + 1 + 1 = 9 ("32.767,00").
                base.MaxLength += (int)Math.Truncate(this.ValorMaximo.ToString().Length / 3m);
            }
            else
            {
                // With 999999 a multiple of three digits needs one separator fewer: 6 + 1 = 7
                // ("999.999").
                base.MaxLength += (int)Math.Truncate(this.ValorMaximo.ToString().Length / 3m) - 1;
            }
        }

        #endregion

    }
}
