using NORVELOR.Helpers;
using NORVELOR.ViewModels;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// One billing-history record shown as HTML (BillingHistoryRecordCell). Only a selectable
    /// row (a record with a statement) can be tapped; PDFStatementID names that statement.
    /// </summary>
    public class BillingHistoryRecordCellViewModel : BaseViewModel
    {
        /// <summary>
        /// The record's description after the transformer, as the cell shows it.
        /// </summary>
        public string HtmlContent { get; }

        public bool IsSelectable { get; }

        /// <summary>
        /// 0 when the record has no statement.
        /// </summary>
        public int PDFStatementID { get; set; }

        public BillingHistoryRecordCellViewModel(string htmlText, IContentTransformer htmlContentTransformer, bool isSelectable)
        {
            HtmlContent = htmlContentTransformer.Transform(htmlText);
            IsSelectable = isSelectable;
        }
    }
}
