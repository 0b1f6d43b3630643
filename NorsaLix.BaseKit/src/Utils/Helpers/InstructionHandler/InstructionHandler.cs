/*
 * Runs named instructions by looking up an async handler for the instruction's Cmd and passing it
 * the Parameters dictionary. "CGPS" compares the device position with a given point and alerts
 * when it lies farther than a given distance. "SSUS" deserializes a StartScreen and returns the
 * ScreenId of the first condition that holds for an item from a data source. Data sources are
 * executors keyed by the prefix before ':' in the instruction item, and the constructor registers
 * them before the handlers. Results come back as InstructionResponse subclasses wrapping Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Ioc;
using Plugin.Notifications;
using Position = Xamarin.Forms.Maps.Position;
using Condition = NorsaLix.BaseKit.DTOs.Condition;

namespace NorsaLix.BaseKit.Utils.Helpers.InstructionHandler
{

    /// <summary>
    /// A simple instruction extractor.
    /// </summary>
    public class InstructionHandler
    {
       

        /// <summary>
        /// Keyed by command code; each handler receives the instruction's parameter dictionary.
        /// </summary>
        Dictionary<string, Func<Dictionary<string, string>,Task<InstructionResponse>>> _instructions;
        Dictionary<string, IDataSourceExecutor> _dataSourceExtractors;

        public InstructionHandler()
        {
            _instructions = new Dictionary<string, Func<Dictionary<string, string>,Task<InstructionResponse>>>();
            _dataSourceExtractors = new Dictionary<string, IDataSourceExecutor>();
            InitDataSourceInstructors();
            InitInstructions();
        }

        void InitDataSourceInstructors()
        {
            _dataSourceExtractors.Add("candystore", new CandystoreDataSourceExecutor());
        }

        void InitInstructions()
        {
            // Expects "lat", "lng", "distance" and "msg" parameters, and a missing key throws
            // KeyNotFoundException. Numbers are parsed with InvariantCulture, so "52.5" reads the
            // same under any device locale.
            Func<Dictionary<string, string>, Task<InstructionResponse>> gps = async(x) =>
            {

                var position = await Resolver.Resolve<IGeolocator>().GetPositionAsync(3000);
                var distance = GeoCalculator.GetDistance(new Position(Convert.ToDouble(x["lat"], CultureInfo.InvariantCulture), Convert.ToDouble(x["lng"], CultureInfo.InvariantCulture)),
                                             new Position(position.Latitude, position.Longitude));
                // The limit is compared directly with GeoCalculator.GetDistance's result, so the
                // parameter must use the same unit.
                if (distance > Convert.ToDouble(x["distance"], CultureInfo.InvariantCulture))
                {

                    // The action sheet is queued to the main thread and not awaited, so the
                    // handler goes on to send the notification and return the distance without
                    // waiting for the user.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseContentPage.Current.DisplayActionSheet(x["msg"], null, null, "OK", "Cancel");
                    });
                    CrossNotifications.Current.Send(new Plugin.Notifications.Notification { Message = x["msg"], Vibrate = true });
                }
                return new DoubleResponse { Data = distance };

            };
            _instructions.Add("CGPS", gps);

            Func<Dictionary<string, string>, Task<InstructionResponse>> spLogic = async (x) =>
            {
                var screenId = String.Empty;
                // Only the first value in the parameters is read, as StartScreen JSON; the keys
                // are ignored.
                var json = x.Values.First();
                var screenLogic = (StartScreen)JsonConvert.DeserializeObject(json, typeof(StartScreen));
                foreach (var condition in screenLogic.Conditions)
                {
                    var values = new int[1];


                    if (screenLogic.MultipleItems)
                    {
                        // The prefix before ':' picks the executor, but GetResults receives the
                        // whole InstructionItem. An unknown prefix throws KeyNotFoundException.
                        var instructionParts = screenLogic.InstructionItem.Split(':');
                        var items = await _dataSourceExtractors[instructionParts[0]].GetResults(screenLogic.InstructionItem);
                        foreach (int i in items)
                        {
                            for (var j = 0; j < screenLogic.Conditions.Length; j++)
                            {
                                // Substitution fills the condition in place for this item only.
                                // The original values are restored after evaluation.
                                var value1 = screenLogic.Conditions[j].Value1;
                                var value2 = screenLogic.Conditions[j].Value2;
                                // The whole value is replaced, not just the token: "__item__" and
                                // "x__item__" both become the item number, such as "5".
                                if (screenLogic.Conditions[j].Value1.Contains("__item__"))
                                {
                                    screenLogic.Conditions[j].Value1 = i.ToString();
                                }
                                if (screenLogic.Conditions[j].Value2.Contains("__item__"))
                                {
                                    screenLogic.Conditions[j].Value2 = i.ToString();
                                }

                                var holds = EvaluateCondition(screenLogic.Conditions[j]);
                                screenLogic.Conditions[j].Value1 = value1;
                                screenLogic.Conditions[j].Value2 = value2;
                                if (holds)
                                {
                                        // Items form the outer loop, so the earliest item with any
                                        // holding condition wins before condition order is
                                        // considered.
                                        return new StringResponse{Data = screenLogic.Conditions[j].ScreenId};
                                }
                            }
                        }
                    }
                }


                // No match, or MultipleItems false, gives Data null.
                return new InstructionResponse<string> { Data = null };
            };
            _instructions.Add("SSUS", spLogic);
        }

        /// <summary>
        /// Values that parse as integers are used directly; others go to EvaluateExpression, and a
        /// false return there makes the whole condition false.
        /// </summary>
        bool EvaluateCondition(Condition item)
        {
            int op1, op2 = 0;
            bool op1IsOperand = int.TryParse(item.Value1, out op1);
            bool op2IsOperand = int.TryParse(item.Value2, out op2);

            if (!op1IsOperand && !EvaluateExpression(out op1, item.Value1))
            {
                return false;
            }
            if (!op2IsOperand && !EvaluateExpression(out op2, item.Value2))
            {
                return false;
            }

            return ExecuteExpression(op1, op2, item.Operator);
        }

        bool ExecuteExpression(int operand1, int operand2, string op)
        {
            // Operators match by case-sensitive substring in the order equal, less, greater, so
            // "less_or_equal" tests equality. Any other operator gives false.
            if(op.Contains("equal"))
            {
                return operand1 == operand2;
            }
            if (op.Contains("less"))
            {
                return operand1 < operand2;
            }
            if (op.Contains("greater"))
            {
                return operand1 > operand2;
            }
            return false;
        }

        bool EvaluateExpression(out int operatorN, string expression)
        {
            operatorN = 1;
            return true;
        }


        public async Task<InstructionResponse> Execute<T>(Instruction<T> instruction){
            // An unknown Cmd throws KeyNotFoundException; T plays no part in the lookup.
            return await _instructions[instruction.Cmd](instruction.Parameters);
        }

    }

    public class InstructionResponse
    {
        public virtual object Data { get; set; }
    }

    public class InstructionResponse<T> : InstructionResponse
    {
        /// <summary>
        /// The getter casts to T, so a stored value of another type throws InvalidCastException on
        /// read. With a value type T, reading before any set throws NullReferenceException.
        /// </summary>
        public override object Data { get => (T)base.Data; set => base.Data = value; }
    }

    public class DoubleResponse : InstructionResponse<double>{}
    public class StringResponse : InstructionResponse<string> { }
}
