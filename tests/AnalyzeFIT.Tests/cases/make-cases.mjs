// Writes the test cases beside this script with Garmin's own JavaScript encoder: records that
// carry array fields, and records whose channels start late or drop out.
// Run: npm install @garmin/fitsdk && node make-cases.mjs   (needs Node.js 18 or later)
import { Encoder, Profile } from "@garmin/fitsdk";
import { writeFileSync } from "node:fs";

const here = new URL(".", import.meta.url).pathname;
const M = Profile.MesgNum;
const start = new Date("2026-06-03T09:00:00Z");

function write(name, [fieldName, units], records) {
    const devId = { mesgNum: M.DEVELOPER_DATA_ID, developerDataIndex: 0,
        applicationId: [1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16], applicationVersion: 1 };
    const desc = { mesgNum: M.FIELD_DESCRIPTION, developerDataIndex: 0, fieldDefinitionNumber: 0,
        fitBaseTypeId: 2, fieldName, units };
    const enc = new Encoder({ fieldDescriptions: { 0: { developerDataIdMesg: devId, fieldDescriptionMesg: desc } } });
    enc.writeMesg({ mesgNum: M.FILE_ID, type: "activity", manufacturer: "development", product: 1, timeCreated: start });
    enc.writeMesg(devId);
    enc.writeMesg(desc);
    records.forEach((r, i) => enc.writeMesg({ mesgNum: M.RECORD, timestamp: new Date(start.getTime() + i * 1000), ...r }));
    writeFileSync(here + name, enc.close());
}

// Pedal dynamics: a power phase holds its start and end angles, the developer field two forces.
write("arrays.fit", ["Pedal Force", "N"], [
    { heartRate: 120, leftPowerPhase: [10, 200], developerFields: { 0: [40, 42] } },
    { heartRate: 121, leftPowerPhase: [12, 198], developerFields: { 0: [41, 43] } }]);
// Total hemoglobin and distance start a record after saturation, which then drops out; the
// sensor's SmO2 field has no THb twin.
write("gaps.fit", ["SmO2 Sensor on Right Leg", "%"], [
    { saturatedHemoglobinPercent: 25, developerFields: { 0: 50 } },
    { saturatedHemoglobinPercent: 25, totalHemoglobinConc: 12, distance: 5, developerFields: { 0: 51 } },
    { totalHemoglobinConc: 10, distance: 10, developerFields: { 0: 52 } }]);
