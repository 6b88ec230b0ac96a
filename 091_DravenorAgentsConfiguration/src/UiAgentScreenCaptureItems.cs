using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Identifies Ui Agent Screen Capture text items.
    /// </summary>
    public enum UiAgentScreenCaptureItems
    {
        /// <summary>
        /// Screen Capture dialog title.
        /// </summary>
        [Language(LanguageConst.ScreenCaptureFormlblstring)]
        ScreenCaptureFormlbl,

        /// <summary>
        /// Preview Group box title.
        /// </summary>
        [Language(LanguageConst.PreviewMenuItemstring)]
        groupControl1lbl,

        /// <summary>
        /// 'New Capture' Group box title.
        /// </summary>
        [Language(LanguageConst.NewCaptureMenuItemstring)]
        groupControl2lbl,

        /// <summary>
        /// Send Group box title.
        /// </summary>
        [Language(LanguageConst.SendMenuItemstring)]
        groupControl3lbl,
  
       /// <summary>
        /// Send by Email label.
       /// </summary>
        [Language(LanguageConst.SendByEmaillblstring)]
        SendEmailLbl,  

        /// <summary>
        /// New Capture Button caption.
        /// </summary>
        [Language(LanguageConst.NewCaptureButtonstring)]
        NewCaptureButton, 

        /// <summary>
        /// Save Button caption.
        /// </summary>
        [Language(LanguageConst.SaveButtonstring)]
        SaveButton,

        /// <summary>
       /// Send to Support Button caption.
       /// </summary>
        [Language(LanguageConst.SendToSupprtButtonstring)]
        SendToSupportButton,  

        /// <summary>
        /// Close Button caption.
        /// </summary>
        [Language(LanguageConst.CloseButtonstring)]
        CloseButton,

        /// <summary>
        /// Can not send email message.
        /// </summary>
        [Language(LanguageConst.SendEmailErrorMessagestring)]
        SendEmailErrorMessage,

        /// <summary>
        /// OK button caption
        /// </summary>
        [Language(LanguageConst.DlgConfirmOkstring)]
        DlgConfirmOk
    }
}
