/*
 * Base for tool dialogs: a white, fixed, non-resizable window with no minimize or maximize box.
 * Its font is swapped for the one FontUtils.GetFont returns for the same size, style, unit and
 * character set. On load, if the form is larger than a working area over 640 wide and at least 480
 * high, it is shrunk to 90% of that area. Its maximum size is then set to the union of all
 * screens' working areas.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Linq;



namespace Welnolia.Tormetro.Views.Window

{

    class ToolFormBase : FormBase

    {

        public ToolFormBase()

        {

            BackColor = Color.White;

            FormBorderStyle = FormBorderStyle.FixedDialog;



            MaximizeBox = false;

            MinimizeBox = false;

            SizeGripStyle = SizeGripStyle.Hide;

            if (!DesignMode)

            {

                var font = Font;

                Font = FontUtils.GetFont(font.Size, font.Style, font.Unit, font.GdiCharSet);

            }

        }



        private void InitializeComponent()

        {

            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolFormBase));

            this.SuspendLayout();

            resources.ApplyResources(this, "$this");

            this.Name = "ToolFormBase";

            this.ResumeLayout(false);

        }

        protected override void OnLoad(System.EventArgs e)

        {

            base.OnLoad(e);

            try

            {

                Rectangle cur = GetCombinedWorkingArea();

                var screen = Screen.FromControl(this);

                if (screen != null)

                {

                    if (screen.WorkingArea.Width > 640)

                    {

                        if (screen.WorkingArea.Height >= 480)

                        {

                            // With a 1920x1040 working area, a 2000x900 form becomes 1728x900.
                            if (Width > screen.WorkingArea.Width || Height > screen.WorkingArea.Height)

                            {

                                // 限制窗体大小为工作区大小

                                MaximumSize = cur.Size;

                                AutoSize = false; // 允许同时应用 Size 和 Maximum SizeY

                                Size = new Size(

                                    Math.Min(Width, (int)(screen.WorkingArea.Width * 0.9)),

                                    Math.Min(Height, (int)(screen.WorkingArea.Height * 0.9))

                                );

                            }

                        }

                    }



                }

            }

            catch

            {

            }

        }



        /// <summary>
        /// With no screens it returns Rectangle.Empty; two side-by-side 1920x1040 areas give a
        /// 3840x1040 rectangle.
        /// </summary>
        public static Rectangle GetCombinedWorkingArea()

        {

            if (!Screen.AllScreens.Any())

                return Rectangle.Empty;

            return Screen.AllScreens.Select(screen => screen.WorkingArea)

                                   .Aggregate((r1, r2) => Rectangle.Union(r1, r2));

        }

    }

}
